/*
 * Builds the dependency-injection container: the engine with the site's entity, role and code
 * types, then rate limiting, data protection, one bound options class per configuration section,
 * external clients and integrations, and last the site's own classes. Several groups are
 * registered by scanning this assembly: payment gateway settings descriptors, identifier handlers,
 * options configurators and services picked by name suffix. Adding a class of the right shape
 * therefore registers it without editing this file. Order matters for the suffix scan, because
 * addSiteServices skips any class already registered under its own type, so explicit registrations
 * made earlier keep their lifetimes and factories.
 */
using System.Reflection;
using Melsano.PgccService;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Subscriptions;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Integrations.Telrivik.LocalProxy;
using Melsano.Signer.Site.Authentication;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Commands;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.ParentIntegration;
using Melsano.Signer.Site.Services;
using Melsano.Commons.TrustArbitrator;
using Melsano.Commons.TrustArbitrator.All;
using Melsano.Commons.SmsSender;
using Melsano.Cloudhub.ClientCore;
using Melsano.GerenciaNet.Client;
using Melsano.Pki.Stores;
using Melsano.Signer.Site.Services.Payments;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Services.DocumentAccessValidationHandlers;
using Melsano.Signer.Site.Services.Graph;
using Melsano.Signer.Site.Services.Hsm;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Localization;
using Melsano.Signer.Site.Services.NotificationProviders;
using Microsoft.Extensions.Localization;
using Melsano.Signer.Site.Services.Payments.Settings;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;
using Melsano.Signer.Site.Services.Integrations.Telrivik;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.DataStorage;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Signer.Site
{
    public partial class Startup
    {
        /// <summary>
        /// Registers the engine (database from General:DatabaseProvider / ConnectionStrings, Hangfire,
        /// authentication, blob storage, e-mail) with the site's types, then the site's settings,
        /// services, jobs and command-line tools.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            // The type arguments bind the engine to the site's entities, models, codes and roles;
            // dataStorageSetupAction routes database provider setup through configureDataStorage
            // below.
            services.AddMelsanoSpa<
                BusinessService, EntitiesRepository, AppDbContext, RoleAuthorizationService, SubscriptionMapper,
                SubscriptionCache, MailFormatter, ModelConverter, ParentIntegrationHelper, PostAuthenticationMiddleware,
                Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
                SubscriptionData, SubscriptionModel, UserData, UserModel, AuthorizationData, RootAuthorizationData,
                SubscriptionAccessModel, SubscriptionAccessDetailedModel, EventTypes, EntityTypes, ErrorCodes,
                Roles, RootRoles, Permissions, BlobStorageFolders>(
                    Configuration, configureSpaOptions, dataStorageSetupAction: configureDataStorage)
                .AddInitializer<AppInitializer>();
            // The site's themes over the engine's provider.
            services.AddSingleton<Melsano.Spa.Engine.Services.IThemeProvider, ThemeProvider>();

            // Policies come from configureRateLimiter.
            services.AddRateLimiter(configureRateLimiter);
            services.AddCustomDataProtection(Configuration);
            // A single instance serves the whole process.
            services.AddSingleton<ISymmetricEncryptor, SymmetricEncryptor>();

            // Each call binds a configuration section to its options class by name; a missing
            // section leaves the class at its defaults rather than failing. Some sections
            // (Scanner, Datavalid, TrustServices, Telrivik) are bound again by the library
            // registrations below.
            services.Configure<AccessControlConfig>(Configuration.GetSection("AccessControl"));
            services.Configure<AdvancedSearchConfig>(Configuration.GetSection("AdvancedSearch"));
            services.Configure<AmpliaConfig>(Configuration.GetSection("Amplia"));
            services.Configure<AppEmailConfig>(Configuration.GetSection("Email"));
            services.Configure<AppGeneralConfig>(Configuration.GetSection("General"));
            services.Configure<AppScannerConfig>(Configuration.GetSection("Scanner"));
            services.Configure<AuthenticatorConfig>(Configuration.GetSection("Authenticator"));
            services.Configure<BatchesConfig>(Configuration.GetSection("Batches"));
            services.Configure<BillingConfig>(Configuration.GetSection("Billing"));
            services.Configure<BusinessHoursConfig>(Configuration.GetSection("BusinessHours"));
            services.Configure<CentralizedLinkConfig>(Configuration.GetSection("CentralizedLink"));
            services.Configure<ClickwrapConsentConfig>(Configuration.GetSection("ClickwrapConsent"));
            services.Configure<CloudSignatureSessionConfig>(Configuration.GetSection("CloudSignatureSession"));
            services.Configure<ContactConfig>(Configuration.GetSection("Contact"));
            services.Configure<CscConfig>(Configuration.GetSection("Csc"));
            services.Configure<CustomResourcesConfig>(Configuration.GetSection("CustomResources"));
            services.Configure<DatavalidConfig>(Configuration.GetSection("Datavalid"));
            services.Configure<DigitalSignatureConfig>(Configuration.GetSection("DigitalSignature"));
            services.Configure<DocumentAccessValidationConfig>(Configuration.GetSection("DocumentAccessValidation"));
            services.Configure<DocumentDownloadConfig>(Configuration.GetSection("DocumentDownload"));
            services.Configure<DocumentTypesConfig>(Configuration.GetSection("DocumentTypes"));
            services.Configure<ElectronicSignatureAuthenticationCodeConfig>(Configuration.GetSection("ElectronicSignatureAuthenticationCode"));
            services.Configure<ElectronicSignatureConfig>(Configuration.GetSection("ElectronicSignature"));
            services.Configure<ElectronicSignaturePixAuthenticationConfig>(Configuration.GetSection("ElectronicSignaturePixAuthentication"));
            services.Configure<EnvelopesConfig>(Configuration.GetSection("Envelopes"));
            services.Configure<FaceTecConfig>(Configuration.GetSection("FaceTec"));
            services.Configure<GoogleTagManagerConfig>(Configuration.GetSection("GoogleTagManager"));
            services.Configure<GraphConfig>(Configuration.GetSection("Graph"));
            services.Configure<HealthDocumentConfig>(Configuration.GetSection("HealthDocument"));
            services.Configure<HomologationWatermarkConfig>(Configuration.GetSection("HomologationWatermark"));
            services.Configure<HsmConfig>(Configuration.GetSection("Hsm"));
            services.Configure<IdentifierScopeConfig>(Configuration.GetSection("IdentifierScope"));
            services.Configure<InstanceSignatureCertificateConfig>(Configuration.GetSection("InstanceSignatureCertificate"));
            services.Configure<InvoiceReceiptConfig>(Configuration.GetSection("InvoiceReceipt"));
            services.Configure<IuguConfig>(Configuration.GetSection("Iugu"));
            services.Configure<LegalConfig>(Configuration.GetSection("Legal"));
            services.Configure<NFEioConfig>(Configuration.GetSection("NFEio"));
            services.Configure<NotarizeConfig>(Configuration.GetSection("Notarize"));
            services.Configure<NotificationProvidersConfig>(Configuration.GetSection("NotificationProviders"));
            services.Configure<PaymentGatewayConfig>(Configuration.GetSection("PaymentGateway"));
            services.Configure<PdfConfig>(Configuration.GetSection("Pdf"));
            services.Configure<PrinterFriendlyConfig>(Configuration.GetSection("PrinterFriendly"));
            services.Configure<PushNotificationConfig>(Configuration.GetSection("PushNotification"));
            services.Configure<ReminderConfig>(Configuration.GetSection("Reminder"));
            services.Configure<SignatureTypesConfig>(Configuration.GetSection("SignatureTypes"));
            services.Configure<SigningTagsConfig>(Configuration.GetSection("SigningTags"));
            services.Configure<SupportChatConfig>(Configuration.GetSection("SupportChat"));
            services.Configure<SocialNameConfig>(Configuration.GetSection("SocialName"));
            services.Configure<TelrivikConfig>(Configuration.GetSection("Telrivik"));
            services.Configure<TermsOfUseConfig>(Configuration.GetSection("TermsOfUse"));
            services.Configure<TimestamperConfig>(Configuration.GetSection("Timestamper"));
            services.Configure<TotalsConfig>(Configuration.GetSection("Totals"));
            services.Configure<TrustServicesConfig>(Configuration.GetSection("TrustServices"));
            services.Configure<ValidationStampConfig>(Configuration.GetSection("ValidationStamp"));
            services.Configure<ValidationWarmupConfig>(Configuration.GetSection("ValidationWarmup"));
            services.Configure<VisualRepresentationConfig>(Configuration.GetSection("VisualRepresentation"));
            services.Configure<WhatsappConfig>(Configuration.GetSection("Whatsapp"));
            services.Configure<ZoomConfig>(Configuration.GetSection("Zoom"));

            // Reads the same Telrivik section as TelrivikConfig above, with the site's own data
            // protector and storage types.
            services.AddTelrivikLocalProxy<TelrivikDataProtector, TelrivikDataStorage>(Configuration.GetSection("Telrivik"));
            // Each library's registration returns a builder whose Configure binds that library's
            // own section.
            services.AddPgccService().Configure(Configuration.GetSection("Pgcc")).AddStandardProviders();
            services.AddTelreTo().Configure(Configuration.GetSection("TelreTo"));
            services.AddPdfService().Configure(Configuration.GetSection("PdfService"));
            services.AddGerenciaNet().Configure(Configuration.GetSection("GerenciaNet"));
            // AddAll registers every trust arbitrator source the library offers; the section then
            // configures them.
            services.AddTrustArbitrator().AddAll().Configure(Configuration.GetSection("TrustArbitrator"));
            services.AddBrazilTrustServices().Configure(Configuration.GetSection("TrustServices"));
            services.AddCloudhub().Configure(Configuration.GetSection("Cloudhub"));
            // The options lambda sets nothing, so the providers' settings come only from the SMS
            // section.
            services.AddSmsSender(options => { }).AddAllProviders().Configure(Configuration.GetSection("SMS"));
            services.AddScanner().Configure(Configuration.GetSection("Scanner"));
            services.AddDatavalid().Configure(Configuration.GetSection("Datavalid"));
            // A new AmpliaService per scope, with endpoint and API key read from AmpliaConfig each
            // time one is created.
            services.AddScoped<IAmpliaService>(sp => new AmpliaService(sp.GetRequiredService<IOptions<AmpliaConfig>>().Value.EndpointUrl, sp.GetRequiredService<IOptions<AmpliaConfig>>().Value.ApiKey));
            services.AddScoped<INonceStore, NonceStore>();
            // Picks the HSM implementation per scope from HsmConfig, and ActivatorUtilities fills
            // the chosen class's constructor from the container. For example, Enabled true with
            // Type DinamoPocket yields DinamoPocketService, while Enabled false (or an unmatched
            // type) yields HsmDisabled whatever the type.
            services.AddScoped<IHsmService>(sp =>
            {
                var hsm = sp.GetRequiredService<IOptions<HsmConfig>>().Value;
                if (hsm.Enabled && hsm.Type == HsmServiceTypes.Amplia)
                    return ActivatorUtilities.CreateInstance<AmpliaHsmService>(sp);
                if (hsm.Enabled && hsm.Type == HsmServiceTypes.DinamoPocket)
                    return ActivatorUtilities.CreateInstance<DinamoPocketService>(sp);
                if (hsm.Enabled && hsm.Type == HsmServiceTypes.MasterDinamoPocket)
                    return ActivatorUtilities.CreateInstance<MasterDinamoPocketService>(sp);
                return new HsmDisabled();
            });
            services.AddScoped<IPaymentGatewayOperationRecorder, PaymentGatewayOperationRecorder>();
            // 076's factory on the NFE.io key (NFEioService hands it an HttpClient of its own per call).
            services.AddSingleton(sp => new Melsano.NFEio.Client.NFEioClientFactory(sp.GetRequiredService<IOptions<NFEioConfig>>().Value.ApiKey));
            services.AddScoped<GraphServiceAuthenticator>();
            // A client per scope whose bearer tokens come from the scoped
            // GraphServiceAuthenticator, with GraphConfig's endpoint as its base address.
            services.AddScoped(sp => new GraphServiceClient(new BaseBearerTokenAuthenticationProvider(sp.GetRequiredService<GraphServiceAuthenticator>()),
                sp.GetRequiredService<IOptions<GraphConfig>>().Value.Endpoint));
            // Every concrete descriptor in the assembly becomes a singleton under the interface
            // (the interface itself counts as abstract and is skipped), so resolving
            // IEnumerable<IPaymentGatewaySettingsDescriptor> yields one of each.
            foreach (var descriptor in typeof(Startup).Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(IPaymentGatewaySettingsDescriptor).IsAssignableFrom(t)))
            {
                services.AddSingleton(typeof(IPaymentGatewaySettingsDescriptor), descriptor);
            }
            services.AddSingleton<PaymentGatewaySettingsDescriptors>();
            // The effective gateway settings (configuration under the administrator's stored ones): one for the
            // process, reloaded at start and on its interval by the refresh service and after each save.
            services.AddSingleton<PaymentGatewaySettingsProvider>();
            // Forwards the interface to the concrete registration so both resolve to one shared
            // instance; AddSingleton<I, Impl> here would create a second provider with its own
            // state.
            services.AddSingleton<IPaymentGatewaySettingsProvider>(sp => sp.GetRequiredService<PaymentGatewaySettingsProvider>());
            services.AddHostedService<PaymentGatewaySettingsRefreshService>();
            // The Iugu gateway: the provider the payment gateway service picks, the credential validator the
            // gateway settings check, its error parser and its one throttle for the process (its service and
            // converter join with the site's services below).
            services.AddScoped<IPaymentGatewayProvider, Services.Payments.Iugu.IuguGatewayProvider>();
            services.AddScoped<IPaymentGatewayCredentialValidator, Services.Payments.Iugu.IuguCredentialValidator>();
            services.AddScoped<Services.Payments.Iugu.IuguErrorParser>();
            // One throttle for the process, built on the shared settings provider and the system
            // clock, so its limits apply across all requests.
            services.AddSingleton<Services.Payments.Iugu.IIuguRequestThrottle>(sp =>
                new Services.Payments.Iugu.IuguRequestThrottle(sp.GetRequiredService<IPaymentGatewaySettingsProvider>(), TimeProvider.System));
            // Every concrete handler is added under the same interface, so resolving
            // IEnumerable<IIdentifierHandler> yields one of each per scope.
            foreach (var handler in typeof(Startup).Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(IIdentifierHandler).IsAssignableFrom(t)))
            {
                services.AddScoped(typeof(IIdentifierHandler), handler);
            }
            // The site's option configurators (identifier scope, download, JSON, header policies); the
            // reprotect command's data protection configurator is for its own host only.
            foreach (var configurator in typeof(Startup).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsNested && t != typeof(FromAppDiscriminatorDataProtectionConfigurator)))
            {
                // Only exact IConfigureOptions<> interfaces count. A class implementing it for two
                // option types is registered once per interface, each as its own singleton
                // instance.
                foreach (var options in configurator.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConfigureOptions<>)))
                {
                    services.AddSingleton(options, configurator);
                }
            }
            // Customized texts (CustomResources) over the embedded ones: localizers and SPA translation files.
            services.AddSingleton<ResourceManagerStringLocalizerFactory>();
            // The resource-based factory above is registered under its own type only; the
            // IStringLocalizerFactory contract goes to the customizable factory.
            services.AddSingleton<IStringLocalizerFactory, CustomizableStringLocalizerFactory>();
            services.AddSingleton<Melsano.Spa.Engine.Services.TranslationFileProvider>();
            // As with the localizers, the engine's provider stays available by its concrete type
            // while the interface resolves to the custom one.
            services.AddSingleton<Melsano.Spa.Engine.Services.ITranslationFileProvider, CustomTranslationFileProvider>();
            services.AddDocumentAccessValidationHandlers();
            // Registers IHttpClientFactory for services that create plain clients.
            services.AddHttpClient();
            // CSC providers: the client's and the token cache's calls through the handler that pins their servers' certificates.
            services.AddTransient<Services.Csc.CscClientHttpMessageHandler>();
            // A typed client whose primary handler is resolved from the container; the handler is
            // transient because each handler pipeline built by the client factory needs its own
            // instance.
            services.AddHttpClient<Services.Csc.CscClientService>().ConfigurePrimaryHttpMessageHandler<Services.Csc.CscClientHttpMessageHandler>();
            // A named client keyed by the authenticator's full type name, with the same pinning
            // handler as the typed client.
            services.AddHttpClient(typeof(Services.Csc.CscClientAuthenticator).FullName!).ConfigurePrimaryHttpMessageHandler<Services.Csc.CscClientHttpMessageHandler>();
            // A single authenticator for the process, so its token cache outlives any one request.
            services.AddSingleton<Services.Csc.CscClientAuthenticator>();
            // Notification provider settings kept in the database: loaded (one loader for the process) at start and polled.
            services.AddSingleton<NotificationProviderConfigurationLoader>();
            // Runs once at host start to load the stored provider settings through the shared
            // loader.
            services.AddHostedService<Services.Hosted.NotificationProviderStartupService>();
            // Keeps polling the stored settings through the same loader while the host runs.
            services.AddHostedService<Services.Hosted.NotificationProviderConfigurationPollingService>();
            // Must run after the explicit registrations above, since its scan skips classes
            // already registered under their own type; jobs are added afterwards.
            addSiteServices(services);
            services.AddJobs();

            // Commands run by the command-line tool registered here.
            services.AddCommandLineTool()
                .AddCommand<ReprotectTicketsCommand>()
                .AddCommand<EncryptDataProtectionKeysCommand>();
        }

        /// <summary>
        /// SQL Server as the site's migrations are written, and PostgreSQL; the engine picks one from
        /// General:DatabaseProvider (or the connection string's provider name).
        /// </summary>
        private void configureDataStorage(DataStorageBuilder<AppDbContext> builder)
        {
            // SQL Server is marked as the default when nothing selects a provider.
            builder.AddProvider(new SqlServerDatabaseProvider<AppDbContext, SqlServerDbContext>(Configuration), isDefault: true);
            // PostgreSQL is built without Configuration, unlike the SQL Server provider.
            builder.AddProvider(new PostgresDatabaseProvider<AppDbContext, PostgresDbContext>());
        }

        /// <summary>
        /// Class name endings that mark a class as a site service for the scan below; the match is
        /// case-sensitive, so a class named InvoiceSender matches but Invoicesender does not.
        /// </summary>
        private static readonly string[] serviceSuffixes =
            ["Service", "Repository", "Provider", "Helper", "Formatter", "Converter", "Cache", "Mapper", "Factory", "Store", "Protector", "Storage", "Manager", "Builder", "Strategy", "State", "Serializer", "Sender", "Authenticator", "Notifier", "Loader"];

        /// <summary>
        /// The site's services, repositories and helpers (one per request), each also under the
        /// site interface named after it (IFooService for FooService) when it has one.
        /// </summary>
        private static void addSiteServices(IServiceCollection services)
        {
            // Keeps concrete, non-generic, top-level classes below the site's root namespace (the
            // trailing dot excludes the root itself, such as Startup) whose name ends in a listed
            // suffix. A class needs at least one constructor without a string parameter. For
            // example, FooService(ILogger<FooService>) is taken, while a class whose only
            // constructor takes a string is skipped.
            var types = typeof(Startup).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && !t.IsNested
                    && t.Namespace?.StartsWith("Melsano.Signer.Site.") == true
                    && serviceSuffixes.Any(s => t.Name.EndsWith(s))
                    && t.GetConstructors().Any(c => c.GetParameters().All(p => p.ParameterType != typeof(string)))
                    && !services.Any(d => d.ServiceType == t));
            foreach (var type in types)
            {
                // One instance per request scope.
                services.AddScoped(type);
                // Looks up an implemented interface by simple name, so FooService is paired with
                // IFooService and with no other interface.
                var contract = type.GetInterface("I" + type.Name);
                // The namespace test keeps library interfaces that happen to share the name out of
                // the container.
                if (contract != null && contract.Namespace?.StartsWith("Melsano.Signer.Site") == true)
                {
                    // Forwards to the class registration so the interface and the class resolve to
                    // the same scoped instance.
                    services.AddScoped(contract, sp => sp.GetRequiredService(type));
                }
            }
        }
    }
}
