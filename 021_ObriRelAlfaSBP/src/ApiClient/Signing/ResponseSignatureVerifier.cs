/*
 * Checks that a bank response body matches the Base64 signature sent with it, using an RSA public
 * key read from a PEM file. The key is loaded in the constructor and again on each Reload, which
 * holds a lock, and a failed load keeps whatever key was set before. Verify turns every error into
 * false with a log entry.
 */
using ObriRel.AlfaSBP.ApiClient.Interfaces;
using ObriRel.AlfaSBP.Configuration;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Resto.Front.Api;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ObriRel.AlfaSBP.ApiClient.Signing
{
    /// <summary>
    /// Component responsible for verifying the digital signature of responses from the bank
    /// </summary>
    public class ResponseSignatureVerifier : IResponseSignatureVerifier
    {
        /// <summary>
        /// The key is kept as plain RSA parameters, so each Verify call imports it into a new
        /// provider.
        /// </summary>
        private RSAParameters _publicKey;
        private readonly ILog _logger;
        private readonly object _sync = new object();


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger">Logger</param>
        public ResponseSignatureVerifier(ILog logger)
        {
            _logger = logger;
            LoadPublicKey();
        }

        /// <summary>
        /// Reloading the public key from the file
        /// </summary>
        public void Reload()
        {
            lock (_sync)
            {
                LoadPublicKey();
            }
        }

        /// <summary>
        /// Verification of the X-Signature header.
        /// </summary>
        /// <param name="data">JSON body in UTF-8</param>
        /// <param name="base64Signature">Base64 value from the header</param>
        /// <returns>true - подпись корректна</returns>
        public bool Verify(string data, string base64Signature)
        {
            // A blank body or signature is rejected before any decoding, with no log entry.
            if (string.IsNullOrWhiteSpace(data))
                return false;

            if (string.IsNullOrWhiteSpace(base64Signature))
                return false;

            try
            {
                var dataBytes = Encoding.UTF8.GetBytes(data);
                var signatureBytes = Convert.FromBase64String(base64Signature);

                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(_publicKey);
                    
                    // This checks a PKCS#1 v1.5 signature over the SHA-256 hash of the UTF-8
                    // bytes. The body must therefore be byte-for-byte what the bank signed, so any
                    // change in whitespace or key order fails.
                    var isValid = rsa.VerifyData(dataBytes, CryptoConfig.MapNameToOID("SHA256"), signatureBytes);

                    if (!isValid)
                        _logger.Warn("Signature verification returned false.");

                    return isValid;
                }
            }
            catch (FormatException ex)
            {
                _logger.Error("Invalid Base64 signature format.", ex);
                return false;
            }
            catch (CryptographicException ex)
            {
                _logger.Error("Cryptographic error during signature verification.", ex);
                return false;
            }
            catch (Exception ex)
            {
                // Any other exception also gives false, so callers see a bad signature and a key
                // problem alike, and only the log tells them apart.
                _logger.Error("Unexpected error during signature verification.", ex);
                return false;
            }
        }

        /// <summary>
        /// Загрузка публичного ключа
        /// </summary>
        private void LoadPublicKey()
        {
            var publicKeyPath = PluginSettingsHelper.QrHeader;

            if (!File.Exists(publicKeyPath))
            {
                _logger.Error($"Public key not found {publicKeyPath}.");
                return;
            }

            // Exceptions from opening or parsing the file are not caught here, so they reach the
            // constructor or the Reload caller.
            using (var reader = File.OpenText(publicKeyPath))
            {
                var pemReader = new PemReader(reader);
                var pemObject = pemReader.ReadObject();

                // Only an RSA public key object is accepted. Any other PEM content leaves the
                // earlier key in place.
                if (!(pemObject is RsaKeyParameters rsaKey))
                {
                    _logger.Error("Invalid public key format.");
                    return;
                }

                _publicKey = DotNetUtilities.ToRSAParameters(rsaKey);
                _logger.Info("Bank public key loaded successfully.");
            }
        }
    }
}
