/*
 * Registers the site's services in the dependency-injection container and picks the
 * certificate-issuing implementation from configuration. Caches, factories and formatters are
 * singletons. Stores, accessors and most business services are scoped per request. The issuing
 * service and its metadata provider are resolved through factory delegates that switch on
 * CertificateManagementConfig.IssuingService. The method also registers a named HTTP client for
 * KMIP and the document generators. It returns the same collection so calls can be chained.
 */
using System;
using System.Net.Http;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.KeyStores.Dinamo;
using Melsano.Amplia.Site.Services.CertificateIssuing;
using Melsano.Amplia.Site.Services.Documents;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Amplia.Site.Services
{
    public static class ServicesStartup
    {
        public static IServiceCollection AddAppServices(this IServiceCollection services)
        {
            services.AddSingleton<IAzureCredentialFactory, AzureCredentialFactory>();
            services.AddSingleton<ICrlCache, CrlCache>();
            services.AddSingleton<CACertificateCache>();
            services.AddSingleton<IQRCodeGenerator, QRCodeGenerator>();
            services.AddSingleton<ISmsFormatter, SmsFormatter>();
            services.AddSingleton<ExtensionProvider>();
            services.AddSingleton<LibraryLoader>();
            services.AddSingleton<Pkcs11Synchronizer>();
            services.AddSingleton<IPhoneNumberHandler, PhoneNumberHandler>();

            // From here on, services are scoped, so each request or scope gets its own instance.
            // Singletons registered above must not take these as constructor dependencies.
            services.AddScoped<BlobStorage>();
            services.AddScoped<ICAServiceFactory, CAServiceFactory>();

            services.AddScoped<ICrlAccessor, CrlAccessor>();
            services.AddScoped<CACertificateAccessor>();
            services.AddScoped<ICertificateStore, CertificateStore>();
            services.AddScoped<ICACertificateStore, CACertificateStore>();
            services.AddScoped<IKeyCsrStore, KeyCsrStore>();
            services.AddScoped<IRepeatablePasswordKeyDerivator, RepeatablePasswordKeyDerivator>();
            services.AddScoped<OcspService>();

            services.AddScoped<RequestContext>();
            services.AddScoped<ScopedModelConverter>();
            services.AddScoped<KeyService>();
            services.AddScoped<CertificateManagementService>();
            services.AddScoped<PropagationService>();
            services.AddScoped<WebhookService>();
            services.AddScoped<IHealthCheck, KeyStoreHealthCheck>();
            services.AddScoped<ICrlConsistencyCheckService, CrlConsistencyCheckService>();
            services.AddScoped<NotificationService>();

            // KeyStores
            services.AddTransient<DinamoService>();

            #region Certificate Issuing
            services.AddScoped<LocalCertificateIssuingService>();
            services.AddSingleton<LocalCertificateIssuingMetadataProvider>();

            // AddHttpClient<T> registers T as a typed client: a transient whose constructor
            // receives a configured HttpClient. Each resolution of this service yields a new
            // instance.
            services.AddHttpClient<AmpliaRegCertificateIssuingService>();
            services.AddSingleton<AmpliaRegCertificateIssuingMetadataProvider>();

            services.AddHttpClient<CertificateIssuing.CaldaVio.CaldaVioClient>();
            services.AddScoped<CertificateIssuing.CaldaVio.CaldaVioIssuingService>();
            services.AddSingleton<CertificateIssuing.CaldaVio.CaldaVioMetadataProvider>();

            // The configured value is read each time the interface is resolved in a scope. An
            // IssuingService value not listed here throws NotImplementedException at resolution,
            // not at startup. For Local and CaldaVio, the interface and the concrete type resolve
            // to the same scoped instance within a scope.
            services.AddScoped<ICertificateIssuingService>(svcs => svcs
                .GetRequiredService<Microsoft.Extensions.Options.IOptions<CertificateManagementConfig>>()
                .Value.IssuingService switch
                {
                    CertificateIssuingServices.Local => svcs.GetRequiredService<LocalCertificateIssuingService>(),
                    CertificateIssuingServices.AmpliaReg => svcs.GetRequiredService<AmpliaRegCertificateIssuingService>(),
                    CertificateIssuingServices.CaldaVio => svcs.GetRequiredService<CertificateIssuing.CaldaVio.CaldaVioIssuingService>(),
                    _ => throw new NotImplementedException(),
                });
            // Registered as a singleton, so the factory runs once and the configured issuing
            // service is fixed for the application's lifetime. It resolves only singleton
            // providers, so no scoped dependency is captured.
            services.AddSingleton<ICertificateIssuingMetadataProvider>(svcs => svcs
                .GetRequiredService<Microsoft.Extensions.Options.IOptions<CertificateManagementConfig>>()
                .Value.IssuingService switch
                {
                    CertificateIssuingServices.Local => svcs.GetRequiredService<LocalCertificateIssuingMetadataProvider>(),
                    CertificateIssuingServices.AmpliaReg => svcs.GetRequiredService<AmpliaRegCertificateIssuingMetadataProvider>(),
                    CertificateIssuingServices.CaldaVio => svcs.GetRequiredService<CertificateIssuing.CaldaVio.CaldaVioMetadataProvider>(),
                    _ => throw new NotImplementedException(),
                });
            #endregion Certificate Issuing

            #region Kryptus
            // Consumers obtain this client through IHttpClientFactory by this exact name, so the
            // string must match where it is requested.
            services.AddHttpClient("KryptusKmipClient")
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) =>
                    {
                        // *NOTE*: We are ignoring certificate errors here.
                        // To do this "properly", we would need to save the remote
                        // certificate at startup (save the certificate?), and validate
                        // here.
                        return true;
                    }
                });
            #endregion

            #region Documents
            services.AddSingleton<DocumentGeneratorProvider>();
            services.AddSingleton<StandardDocumentGenerator>();
            services.AddSingleton<DaltalinDocumentGenerator>();
            #endregion

            return services;
        }
    }
}
