/*
 * Builds the plugin's single service provider and exposes it through static lookups. Initialize
 * registers logging, settings services, the signer, the bank client and the processors. It also
 * registers a named HttpClient that presents a client certificate over TLS 1.2 and takes its base
 * address and key-name header from plugin settings. Problems found there set
 * PluginSettingsHelper.IsConfigValid to false instead of throwing. Initialize must run before
 * either GetService overload, and Dispose releases the provider's disposable singletons.
 */
using System;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Get.Component.KioskExternalOperations.Models.Sbp;
using ObriRel.AlfaSBP.ApiClient;
using ObriRel.AlfaSBP.ApiClient.Dtos.Requests;
using ObriRel.AlfaSBP.ApiClient.FormBuilders;
using ObriRel.AlfaSBP.ApiClient.Interfaces;
using ObriRel.AlfaSBP.ApiClient.Services;
using ObriRel.AlfaSBP.ApiClient.Signing;
using ObriRel.AlfaSBP.Configuration;
using ObriRel.AlfaSBP.Handler;
using ObriRel.AlfaSBP.Interfaces;
using ObriRel.AlfaSBP.Processors;
using ObriRel.AlfaSBP.Properties;
using ObriRel.AlfaSBP.Services;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api;

namespace ObriRel.AlfaSBP.Core
{
    public static class DependencyInjectionContainer
    {
        /// <summary>
        /// Null until Initialize runs; both lookups check it first.
        /// </summary>
        private static IServiceProvider _serviceProvider;
        public static void Initialize()
        {
            var services = new ServiceCollection();

            // Every consumer of ILog gets this wrapper, so its messages carry the calling class
            // and method.
            services.AddSingleton<ILog>(_ => new LogWrapper(PluginContext.Log));
            services.AddSingleton<IConfigService, ConfigService>();
            services.AddSingleton<IOrderExternalDataService, OrderExternalDataService>();
            services.AddSingleton<IButtonService, ButtonService>();
            services.AddSingleton<IMtlsCertificateProvider, MtlsCertificateProvider>();

            // HttpClient с mTLS. Один уровень: если BaseAddress некорректен — IsConfigValid = false.
            services.AddHttpClient("BankApiClient", (sp, client) =>
                {
                    // This callback runs each time CreateClient("BankApiClient") is called, so
                    // every request PostAsync sends reads the base address and alias from settings
                    // again.
                    var logger = sp.GetRequiredService<ILog>();

                    // When this elapses, SendAsync throws TaskCanceledException, which PostAsync
                    // logs as a timeout.
                    client.Timeout = TimeSpan.FromSeconds(30);

                    ConfigureBaseAddress(client, logger, PluginSettingsHelper.BaseAddress);

                    ConfigureDefaultHeaders(client, logger);
                })
                .ConfigurePrimaryHttpMessageHandler(sp =>
                {
                    // Runs when the factory builds a new handler, not for each request. A null
                    // certificate throws here, inside CreateClient, where PostAsync's catch turns
                    // it into a null reply.
                    var certificateProvider = sp.GetRequiredService<IMtlsCertificateProvider>();

                    var certificate = certificateProvider.GetCertificate()
                                      ?? throw new InvalidOperationException("mTLS certificate is null");

                    var handler = new HttpClientHandler();

                    handler.ClientCertificates.Add(certificate);
                    // Only TLS 1.2 is offered to the bank server.
                    handler.SslProtocols = SslProtocols.Tls12;
                    return handler;
                });
            
            // These builders are transient, but they are injected into the singleton
            // BankApiClient, so only one instance of each is created for it.
            services.AddTransient<IRequestFormBuilder<CreateQrCodeRequest>, QrCodeFormBuilder>();
            services.AddTransient<IRequestFormBuilder<QrPaymentStatusRequest>, QrPaymentStatusFormBuilder>();
            services.AddTransient<IRequestFormBuilder<QrReversalEligibilityRequest>, QrReversalEligibilityFormBuilder>();
            services.AddTransient<IRequestFormBuilder<QrReversalRequest>, QrReversalFormBuilder>();
            // The signer's constructor loads the key file when the signer is first resolved, which
            // normally happens when BankApiClient is first resolved.
            services.AddSingleton<IRequestSigner, CertificateRequestSigner>();
            services.AddSingleton<IApiClient, BankApiClient>();
            services.AddSingleton<IQrReversalService, QrReversalService>();
            services.AddSingleton<IQrStatusService, QrStatusPollingService>();

            services.AddSingleton<ExternalOperationProcessor>();
            // Forwards the interface to the already registered instance, so both lookups return
            // the same processor object.
            services.AddSingleton<ISbpExternalOperationsProcessor>(sp => sp.GetRequiredService<ExternalOperationProcessor>());

            services.AddSingleton<IOrderHandler, OrderHandler>();
            services.AddSingleton<IPaymentProcessor, PaymentProcessor>();
            services.AddSingleton<IPluginServicesInitializer, PluginServicesInitializer>();
            
            // BankApiClient's constructor needs JsonSerializerOptions, so they must be registered
            // before the provider is built.
            ServiceCollectionExtensions.AddJsonOptions(services);

            // Singletons are created lazily on first resolution, so key loading and setting checks
            // happen later, not in this call.
            _serviceProvider = services.BuildServiceProvider();
        }

        /// <summary>
        /// An empty address leaves BaseAddress unset and IsConfigValid unchanged. A trailing slash
        /// is always added, so a value ending in "/sbp" becomes ".../sbp/".
        /// </summary>
        private static void ConfigureBaseAddress(HttpClient client, ILog logger, string baseAddress)
        {
            if (!string.IsNullOrEmpty(baseAddress))
            {
                try
                {
                    client.BaseAddress = new Uri(baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/");
                }
                catch (UriFormatException ex)
                {
                    // The client is still created, but with no BaseAddress. The flag is the only
                    // signal that the settings are unusable.
                    PluginSettingsHelper.IsConfigValid = false;
                    logger.Error(
                        $"Invalid BaseAddress format: '{baseAddress}'. " +
                        "ApiClient will not work.", ex);
                }
            }
        }

        /// <summary>
        /// Clears IsConfigValid on a blank alias or on any exception while adding headers. It never
        /// sets the flag back to true.
        /// </summary>
        private static void ConfigureDefaultHeaders(HttpClient client, ILog logger)
        {
            try
            {
                // A blank alias adds no header and only marks the configuration invalid. A value
                // the header parser refuses throws and reaches the catch.
                AddSafeHeader("key-name", PluginSettingsHelper.KeyAlias);
                client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type",
                    "application/x-www-form-urlencoded");
            }
            catch (Exception ex)
            {
                logger.Error($"{ex}");
                PluginSettingsHelper.IsConfigValid = false;
            }

            return;

            void AddSafeHeader(string name, string value)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    client.DefaultRequestHeaders.Add(name, value);
                    return;
                }

                PluginSettingsHelper.IsConfigValid = false;
            }
        }

        /// <summary>
        /// Returns null for an unregistered type, while the Type overload below throws for one.
        /// </summary>
        public static T GetService<T>()
        {
            if (_serviceProvider == null)
            {
                throw new InvalidOperationException(
                    "DI container has not been initialized. Call DIContainer.Initialize before using it.");
            }

            return _serviceProvider.GetService<T>();
        }

        public static object GetService(Type serviceType)
        {
            if (_serviceProvider == null)
            {
                throw new InvalidOperationException("DI container has not been initialized.");
            }
            
            // GetRequiredService throws InvalidOperationException when nothing is registered for
            // serviceType.
            return _serviceProvider.GetRequiredService(serviceType);
        }

        /// <summary>
        /// The field is not cleared, so later lookups pass the null check and reach the disposed
        /// provider.
        /// </summary>
        public static void Dispose()
        {
            if (_serviceProvider is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
    }
}
