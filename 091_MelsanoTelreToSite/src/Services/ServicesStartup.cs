/*
 * Extension methods that fill the dependency-injection container at startup. One adds the SPA
 * default page parameter provider, and the other registers the application's services as
 * singletons, scoped services or transients. Several interfaces are bound through factory lambdas
 * that resolve a concrete registration, so the interface and the concrete type share the same
 * lifetime-cached instance. The deployment flavour from AppGeneralConfig selects an
 * IServiceResolver, which in turn supplies the metadata handler, the PDF marking service and the
 * attribute certificate integration service. Bio session services and face identity verification
 * services are keyed, so callers can select them by session type or provider name.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.Invoicing;
using Melsano.TelreTo.Site.Services.RemoteSignature;
using Melsano.TelreTo.Site.Services.Bio.FaceIdentityVerification;
using Melsano.TelreTo.Site.Services.Custom.Privetra;
using Melsano.TelreTo.Site.Services.Custom.Rib;
using Melsano.TelreTo.Site.Services.FortFace;
using Melsano.TelreTo.Site.Services.OtherNameFormatter;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using FaceTecOptions = Melsano.FaceTec.Client.FaceTecOptions;

namespace Melsano.TelreTo.Site.Services;

public static class ServicesStartup
{
    /// <summary>
    /// Registers the SPA page parameter provider as scoped, so one instance serves each request
    /// scope, and returns the same collection so calls can be chained.
    /// </summary>
    public static IServiceCollection AddCustomSpaServices(this IServiceCollection services)
    {
        services
            .AddScoped<ISpaDefaultPageParametersProvider, AppSpaDefaultPageParametersProvider>();

        return services;
    }

    /// <summary>
    /// Configuration is only passed on to the flavour-specific registrations. Every registration
    /// here is lazy, so no service is built until it is first resolved.
    /// </summary>
    public static IServiceCollection AddAppServices(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.AddSingleton<DefaultPdfMarkingService>();
        services.AddSingleton<DefaultAttributeCertificateIntegrationService>();

        services.AddSingleton<SignatureSessionTokenProvider>();
        services.AddSingleton<RemoteTokenProvider>();
        services.AddSingleton<DocumentKeyGeneratorProvider>();
        services.AddSingleton<BlobTokenProvider>();
        services.AddSingleton<CertificateRequirementsHandler>();
        services.AddSingleton<ResourceDisposer>();
        services.AddSingleton<TempFileProvider>();
        services.AddSingleton<SignaturePolicyRepository>();
        services.AddSingleton<SignaturePolicyService>();
        services.AddSingleton<KnownRootCAProvider>();
        services.AddSingleton<AppManifestProvider>();
        services.AddSingleton<TimestampProviderSelector>();
        services.AddSingleton<FaceTecEncryptionKeyManager>();
        services.AddSingleton<DocumentGenerator>();
        services.AddSingleton<MongoClientFactory>();
        services.AddSingleton<InvoiceTasksService>();
        services.AddSingleton<EncryptedStreamService>();
        services.AddSingleton<FaceTecIdScanValidationService>();
        services.AddSingleton<SimpleEventNotificationService>();
        services.AddSingleton<DbEventNotificationService>();
        // The factory is transient, but here it is used from the singleton lambda below. Create
        // therefore runs once, on the first resolution of IEventNotificationService, and its
        // result is kept for the application's lifetime.
        services.AddTransient<EventNotificationServiceFactory>();
        services.AddSingleton<IEventNotificationService>(sp =>
            sp.GetRequiredService<EventNotificationServiceFactory>().Create());

        // Forwards the interface to the concrete EntitiesRepository registration instead of
        // building a separate object, so within one scope both the interface and the concrete type
        // resolve to the same instance when that registration is scoped.
        services.AddScoped<IEntitiesRepository>(sp => sp.GetRequiredService<EntitiesRepository>());
        services.AddScoped<BlobStorage>();
        services.AddScoped<FileResolver>();
        services.AddScoped<FileReturner>();
        services.AddScoped<SignatureSubjectResolver>();
        services.AddScoped<RequestContext>();
        services.AddScoped<CertificatesRepository>();
        services.AddScoped<TrustArbitratorProvider>();
        services.AddScoped<WebhookService>();
        services.AddScoped<FileValidationService>();
        services.AddScoped<ScopedModelConverter>();
        services.AddScoped<PkiModelConverter>();
        services.AddScoped<ModelRepository>();
        services.AddScoped<AppUploadService>();
        services.AddScoped<DocumentIdentificationService>();
        services.AddScoped<SecurityContextService>();
        services.AddScoped<SignatureInspectionService>();
        services.AddScoped<CertificateAuthenticationService>();
        services.AddScoped<RemoteSignatureStateService>();
        services.AddScoped<SignatureCompatibilityService>();
        services.AddScoped<LegacyUploadService>();
        services.AddScoped<TimestampService>();
        services.AddScoped<DateTimeService>();
        services.AddScoped<TransactionRepository>();
        services.AddScoped<TransactionService>();
        services.AddScoped<PdfService>();
        services.AddScoped<ApiSessionProvider>();
        services.AddScoped<DocumentIntegrityCheckService>();
        services.AddScoped<SubCAService>();

        services.AddScoped<PkiContext>();

        services.AddScoped<InvoicesRepository>();
        services.AddScoped<InvoiceService>();

        services.AddScoped<ScopedInvoiceProcessor>();

        services.AddScoped<FaceTecService>();
        services.AddScoped<FaceTecFaceMatchingService>();
        services.AddScoped<FaceTecRepository>();
        services.AddScoped<FaceTecTransactionService>();
        services.AddScoped<FaceTecSessionRequestProcessor>();
        services.AddScoped<FaceTecAbisService>();

        services.AddScoped<FortFaceService>();
        services.AddScoped<FortFaceRepository>();

        services.AddScoped<BioService>();
        services.AddScoped<BioDataStorage>();
        services.AddScoped<BioSessionsRepository>();
        services.AddScoped<BioSubjectsRepository>();
        services.AddScoped<BioIdentificationDocumentsRepository>();

        services.AddScoped<BioEnrollmentService>();
        services.AddScoped<BioAuthenticationService>();
        services.AddScoped<BioIdentificationService>();
        services.AddScoped<BioIdentificationDocumentFaceMatchingService>();
        services.AddScoped<BioLivenessService>();
        services.AddScoped<BioIdentificationDocumentCaptureService>();
        services.AddScoped<BioSubjectsService>();
        services.AddScoped<BioIdentificationDocumentsService>();
        services.AddScoped<BioIdentityVerificationService>();
        services.AddScoped<BioSensitiveDataService>();

        services.AddScoped<BioVideoIdentificationService>();
        services.AddScoped<FaceTecIdScanService>();
        services.AddScoped<BioFaceMatchingService>();
        services.AddScoped<TransactionLimitingService>();
        services.AddScoped<BioEnrollmentBatchService>();
        services.AddScoped<BioEnrollmentBatchesRepository>();
        services.AddScoped<SubscriptionPermissionSettingsService>();
        services.AddScoped<SubscriptionSettingsService>();
        services.AddScoped<EventService>();
        services.AddScoped<BioSessionTransactionService>();
        // Only this manual validation service is exposed through an interface. The stats, wait
        // estimate and analyst details services are resolved by their concrete types.
        services.AddScoped<Bio.ManualValidation.IBioManualValidationService, Bio.ManualValidation.BioManualValidationService>();
        services.AddScoped<Bio.ManualValidation.BioManualValidationStatsService>();
        services.AddScoped<Bio.ManualValidation.BioManualValidationWaitEstimateService>();
        services.AddScoped<Bio.ManualValidation.BioManualValidationAnalystDetailsService>();

        // Transient registrations give a new instance on every resolution. DefaultServiceResolver
        // is also the fallback chosen in the flavour switch below.
        services.AddTransient<DefaultMetadataHandler>();
        services.AddTransient<DefaultServiceResolver>();
        services.AddTransient<AttributeCertificateProvider>();

        services.AddTransient<InvoiceProcessor>();

        services.AddTransient<FaceTecAbisClient>();
        services.AddTransient<FaceTecServerClient>();

        services.AddScoped<SignatureServiceProvider>();
        services.AddScoped<PadesSignatureService>();
        services.AddScoped<XadesSignatureService>();
        services.AddScoped<CadesSignatureService>();
        services.AddScoped<TimestampRequesterProvider>();

        services.AddSingleton<FaceTecHttpClientFactory>();
        // Each resolution asks the singleton factory for a client named FaceTecHttpClient, built
        // from the bound FaceTec options. IOptions caches its Value, so changes to those options
        // after the first read are not seen here.
        services.AddTransient<IFaceTecHttpClient>(s =>
            s.GetRequiredService<FaceTecHttpClientFactory>().Create("FaceTecHttpClient", s.GetRequiredService<IOptions<FaceTecOptions>>().Value));

        services.AddTransient<FortFaceHttpMessageHandlerFactory>();
        services.AddTransient<FortFaceClient>();

        // These calls register the flavour-specific services, including the Rib and Privetra
        // resolvers picked in the switch below.
        services
            .AddRibServices(configuration)
            .AddPrivetraServices(configuration);

        services.AddOtherNameFormatters();

        // This is transient, so each request for IServiceResolver reads the flavour from
        // AppGeneralConfig at that moment and returns the matching resolver.
        services.AddTransient<IServiceResolver>(svcs =>
        {
            var appGeneralConfig = svcs.GetRequiredService<IOptions<AppGeneralConfig>>();

            IServiceResolver result;
            // For example, a Flavour of Privetra returns PrivetraServiceResolver, while any value
            // other than Rib or Privetra falls through to DefaultServiceResolver.
            switch (appGeneralConfig.Value.Flavour)
            {
                case Flavours.Rib:
                    result = svcs.GetRequiredService<RibServiceResolver>();
                    break;
                case Flavours.Privetra:
                    result = svcs.GetRequiredService<PrivetraServiceResolver>();
                    break;
                default:
                    result = svcs.GetRequiredService<DefaultServiceResolver>();
                    break;
            }
            return result;
        });

        // Because this is transient, the resolver is consulted on every resolution. The current
        // provider is passed in so the resolver can build the handler from the same scope.
        services.AddTransient<IMetadataHandler>(svcs => svcs.GetRequiredService<IServiceResolver>().GetMetadataValidator(svcs));
        // These two are singletons, so each is produced once, on first resolution. The factory
        // then runs against the root provider, and the flavour resolver's choice stays fixed for
        // the life of the process.
        services.AddSingleton<IPdfMarkingService>(svcs => svcs.GetRequiredService<IServiceResolver>().GetPdfMarkingService(svcs));
        services.AddSingleton<IAttributeCertificateIntegrationService>(svcs => svcs.GetRequiredService<IServiceResolver>().GetAttributeCertificateIntegrationService(svcs));

        // Keyed by session type, so a caller can ask for the ISpecializedBioSessionService that
        // matches a session's type. Each lambda ignores the key and returns the concrete scoped
        // service, so keyed and direct lookups within one scope share a single instance.
        services.AddKeyedScoped<ISpecializedBioSessionService>(
            BioSessionTypes.Liveness,
            (svcs, _) => svcs.GetRequiredService<BioLivenessService>());
        services.AddKeyedScoped<ISpecializedBioSessionService>(
            BioSessionTypes.Enrollment,
            (svcs, _) => svcs.GetRequiredService<BioEnrollmentService>());
        services.AddKeyedScoped<ISpecializedBioSessionService>(
            BioSessionTypes.Authentication,
            (svcs, _) => svcs.GetRequiredService<BioAuthenticationService>());
        services.AddKeyedScoped<ISpecializedBioSessionService>(
            BioSessionTypes.Identification,
            (svcs, _) => svcs.GetRequiredService<BioIdentificationService>());
        services.AddKeyedScoped<ISpecializedBioSessionService>(
            BioSessionTypes.IdentificationDocumentCapture,
            (svcs, _) => svcs.GetRequiredService<BioIdentificationDocumentCaptureService>());
        services.AddKeyedScoped<ISpecializedBioSessionService>(
            BioSessionTypes.IdentificationDocumentFaceMatching,
            (svcs, _) => svcs.GetRequiredService<BioIdentificationDocumentFaceMatchingService>());
        services.AddKeyedScoped<ISpecializedBioSessionService>(
            BioSessionTypes.VideoIdentification,
            (svcs, _) => svcs.GetRequiredService<BioVideoIdentificationService>());

        // Providers are selected by key. Unlike the bio session entries, these registrations build
        // their own instances rather than forwarding to a concrete registration.
        services.AddKeyedScoped<IFaceIdentityVerificationService, FortFaceFaceIdentityVerificationService>(FaceIdentityVerificationProviders.FortFace);
        services.AddKeyedScoped<IFaceIdentityVerificationService, DatavalidFaceIdentityVerificationService>(FaceIdentityVerificationProviders.Datavalid);

        // Replace removes the first IAppExceptionHandler registration already in the collection,
        // if there is one, and adds AppExceptionHandler as a singleton in its place. With a plain
        // Add, enumerating IAppExceptionHandler would still yield the earlier registration as
        // well.
        services.Replace(new ServiceDescriptor(typeof(IAppExceptionHandler), typeof(AppExceptionHandler), ServiceLifetime.Singleton));

        // Returns the same collection so further registrations can be chained after this call.
        return services;
    }
}
