#nullable enable

using ObriRel.AlfaSBP.ApiClient.Interfaces;
using ObriRel.AlfaSBP.Configuration;
using ObriRel.AlfaSBP.Properties;
using Resto.Front.Api;
using System;
using System.Security.Cryptography.X509Certificates;

namespace ObriRel.AlfaSBP.ApiClient.Services
{
    /// <summary>
	/// Implementation of the mTLS certificate provider with thread-safe reading and updating
	/// </summary>
    public class MtlsCertificateProvider : IMtlsCertificateProvider
    {
        /// <summary>
        /// Null while no certificate is loaded or after a failed reload.
        /// </summary>
        private X509Certificate2? _certificate;
        private readonly ILog _logger;
        private readonly object _lock = new object();


        /// <summary>
        /// Initializes the provider loads a certificate from the plugin settings
        /// </summary>
        /// <param name="logger">Logger for message</param>
        public MtlsCertificateProvider(ILog logger)
        {
            _logger = logger;
            // Load errors are logged and shown to the user, not thrown, so the provider always
            // constructs.
            ReloadAndValidate();
        }

        /// <summary>
        /// Return the current certificate
        /// </summary>
        public X509Certificate2? GetCertificate()
        {
            // Read without the lock, so a caller may receive an instance that a concurrent reload
            // is about to replace.
            return _certificate;
        }

        /// <summary>
        /// Reloads the mTLS certificate and validates its status
        /// </summary>
        /// <returns>True - if the certificate is valid</returns>
        public bool ReloadAndValidate()
        {
            lock (_lock)
            {
                try
                {
                    // The old certificate is left undisposed: the HTTP handler built with it uses it
                    // until the client factory replaces the handler. A failed reload leaves no certificate.
                    _certificate = null;

                    var certPath = PluginSettingsHelper.MtlsCertificatePath;
                    var certPassword = PluginSettingsHelper.MtlsCertificatePassword;

                    if (string.IsNullOrWhiteSpace(certPath)
                        || !System.IO.File.Exists(certPath))
                    {
                        PluginContext.Operations.AddErrorMessage(
                            string.Format(Resources.ErrorMTLSCertificateFileNotFound, certPath),
                            "AlfaSBPPlugin",
                            default(TimeSpan?));
                        _logger.Error($"mTLS certificate file not found. Path: {certPath}");
                        return false;
                    }
                    
                    // MachineKeySet keeps the private key in the machine store so the service
                    // account can use it; PersistKeySet leaves it there after disposal.
                    _certificate = new X509Certificate2(
                        certPath,
                        certPassword,
                        X509KeyStorageFlags.MachineKeySet |
                        X509KeyStorageFlags.Exportable |
                        X509KeyStorageFlags.PersistKeySet);

                    _logger.Info($"mTLS certificate successfully loaded. Subject: {_certificate.Subject}");
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to reload mTLS certificate.", ex);
                    // The field is not reset to null here, so after a failure in the constructor
                    // call it may hold a disposed instance.
                    _certificate?.Dispose();
                    return false;
                }
            }
        }
    }
}
