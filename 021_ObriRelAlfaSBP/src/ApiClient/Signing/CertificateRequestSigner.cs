/*
 * Loads an RSA private key from a PEM file named by plugin settings, checks it with a trial
 * signature, and signs request text with it. ReloadAndValidate does the loading under a lock, and
 * the constructor runs it once. A signer built from a missing or bad file therefore exists but
 * holds no key, and Sign throws until a later reload succeeds. BankApiClient signs each JSON body
 * with it and sends the Base64 result as the Authorization header.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ObriRel.AlfaSBP.ApiClient.Interfaces;
using ObriRel.AlfaSBP.Configuration;
using ObriRel.AlfaSBP.Properties;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Resto.Front.Api;

namespace ObriRel.AlfaSBP.ApiClient.Signing
{
    /// <summary>
    /// Подпись запросов Anyway ключом из файла, путь к которому задаётся настройкой SigningCertificatePath.
    /// Ключ загружается и проверяется при создании и при вызове ReloadAndValidate, хранится в памяти, подпись через
    /// RSACryptoServiceProvider и SHA256.
    /// Если файл ключа не найден - будет выведено сообщение об ошибке.
    /// </summary>
    public sealed class CertificateRequestSigner : IRequestSigner
    {
        /// <summary>
        /// Null means there is no usable key. It is set only after the key has parsed and passed
        /// the trial signature.
        /// </summary>
        private RSAParameters? _privateKey;
        private readonly ILog _logger;
        /// <summary>
        /// Serializes concurrent reloads so that two callers cannot interleave clearing and setting
        /// the key.
        /// </summary>
        private readonly object _sync = new();

        public CertificateRequestSigner(ILog logger)
        {
            _logger = logger;
            ReloadAndValidate();
        }

        /// <summary>
        /// Rejects null, empty or whitespace data with ArgumentException. A key must be loaded
        /// first. Errors during signing are logged and rethrown, so BankApiClient's catch turns
        /// them into a null reply.
        /// </summary>
        public string Sign(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
                throw new ArgumentException("Data for signing is empty.");
            if (!_privateKey.HasValue)
                throw new InvalidOperationException("Private key is not loaded.");

            try
            {
                // A fresh provider is built for each call from the stored parameters and disposed
                // at the end, so no provider instance is shared between threads.
                using var rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(_privateKey.Value);
                var bytes = Encoding.UTF8.GetBytes(data);
                // The SHA-256 digest of the UTF-8 bytes is signed, and the raw signature bytes are
                // returned as Base64 text.
                var hash = CryptoConfig.MapNameToOID("SHA256");
                var signature = rsa.SignData(bytes, hash);
                return Convert.ToBase64String(signature);
            }
            catch (Exception e)
            {
                _logger.Error("Error while signing Anyway request.", e);
                throw;
            }
        }

        /// <summary>
        /// Returns true only when the file exists, holds an RSA private key and that key signs the
        /// test data. Every failure is logged and returns false instead of throwing.
        /// </summary>
        public bool ReloadAndValidate()
        {
            lock (_sync)
            {
                try
                {
                    // Cleared first so that any failure below leaves the signer with no key rather
                    // than keeping the previous one.
                    _privateKey = null;

                    var path = PluginSettingsHelper.SigningCertificatePath;

                    // Only this case is also shown to the user as a front error message, with the
                    // path filled into the resource text. Other failures are only logged.
                    if (string.IsNullOrWhiteSpace(path) ||
                        !File.Exists(path))
                    {
                        _logger.Error($"Signing private key file not found. Path: {path}");
                        PluginContext.Operations.AddErrorMessage(
                            string.Format(Resources.ErrorSigningKeyFileNotFound, path),
                            "AlfaSBPPlugin");
                        return false;
                    }

                    using var reader = File.OpenText(path);
                    // PemReader yields a key pair for a traditional RSA private key block and bare
                    // private parameters for a PKCS#8 block. Both are handled below.
                    var pemObject = new PemReader(reader).ReadObject();

                    RSAParameters rsaParams;

                    switch (pemObject)
                    {
                        case AsymmetricCipherKeyPair keyPair:
                        {
                            // If the pair holds a non-RSA key this cast throws
                            // InvalidCastException, which the outer catch turns into false.
                            rsaParams =
                                DotNetUtilities.ToRSAParameters(
                                    (RsaPrivateCrtKeyParameters)keyPair.Private);
                            break;
                        }

                        case RsaPrivateCrtKeyParameters privateKey:
                        {
                            rsaParams =
                                DotNetUtilities.ToRSAParameters(privateKey);
                            break;
                        }

                        // Anything else, such as a certificate, a public key or null when no PEM
                        // object is found, is refused.
                        default:
                        {
                            _logger.Error(
                                "Invalid private key format.");
                            return false;
                        }
                    }

                    if (!ValidatePrivateKey(rsaParams))
                    {
                        return false;
                    }

                    _privateKey = rsaParams;

                    _logger.Info(
                        "Signing private key successfully loaded and validated.");

                    return true;
                }
                catch (Exception ex)
                {
                    // Covers file read errors and PEM parsing exceptions as well as the cast
                    // above.
                    _logger.Error(
                        "Failed to reload signing private key.",
                        ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Importing rejects inconsistent RSA parameters, and the test signature proves the key can
        /// actually sign. Either failure is logged and gives false.
        /// </summary>
        private bool ValidatePrivateKey(RSAParameters parameters)
        {
            try
            {
                using var rsa = new RSACryptoServiceProvider();

                // Validates RSA structure
                rsa.ImportParameters(parameters);

                // Test sign operation
                var testData = Encoding.UTF8.GetBytes("validation-test");

                var signature = rsa.SignData(
                    testData,
                    CryptoConfig.MapNameToOID("SHA256"));

                return signature is { Length: > 0 };
            }
            catch (Exception ex)
            {
                _logger.Error(
                    "Private key validation failed.",
                    ex);

                return false;
            }
        }
    }
}
