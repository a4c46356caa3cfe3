using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Services.DocumentGeneration;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Ascertia;
using Melsano.AmpliaRegNg.Site.Services.NorletraBioServices;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Services.HealthChecks;
using Melsano.AmpliaRegNg.Site.Services.PortalTransparencia;
using Melsano.AmpliaRegNg.Site.Services.ReportGeneration;
using Melsano.AmpliaRegNg.Site.Services.Rfb;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.SmsSender;
using Melsano.Pki.Stores;
using Melsano.SafClient;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public static class ServicesStartup
    {
        /// <summary>
        /// Registers everything the site needs. Call it once at startup, before the container is
        /// built. When a service type is registered more than once, single resolution returns the
        /// last registration.
        /// </summary>
        public static IServiceCollection AddAppServices(this IServiceCollection services)
        {
            // Commands are added to the command-line tool through this chain. A command class left
            // out of it is not registered with the tool.
            services.AddCommandLineTool()
                .AddCommand<Commands.InitializeDataCommand>()
                .AddCommand<Commands.TestRfbQueryCommand>()
                .AddCommand<Commands.TestSmsCommand>()
                .AddCommand<Commands.ImportSealCertificateCommand>()
                .AddCommand<Commands.ClearSealCertificateCommand>()
                .AddCommand<Commands.GetSerproSignatureValidationCommand>()
                .AddCommand<Commands.TestCertificateRenewalAlertCommand>()
                .AddCommand<Commands.MigrateDataCommand>()
                .AddCommand<Commands.MigrateVideoconferencesToExternalStorageCommand>()
#if SAF_EVENT_AUDIT_REPORTS // another version's command (Event.RunAudited/EventAudit/GeneratedEventTypes, Order.Product, ISafService.SearchAsync), out: SafService stores the SAF report blobs itself
                .AddCommand<Commands.GenerateSafReportsCommand>()
#endif
                .AddCommand<Commands.FillServicePlacesIgbeCodeCommand>()
                .AddCommand<Commands.FillRegistrationAgentsCertificateFieldsCommand>()
                .AddCommand<Commands.FillVideoIdentificationResponseCommand>()
                .AddCommand<Commands.ApproveAllRegistrationAgentsCommand>()
                .AddCommand<Commands.CheckCompletedResourcesCommand>()
                .AddCommand<Commands.UpdateAuthoritiesIdentifierCommand>()
                .AddCommand<Commands.FillOrdersApprovalDateCommand>()
                .AddCommand<Commands.FillOrderTransactionsCommand>()
                .AddCommand<Commands.FillOrderVideoIdentificationTransactionsCommand>()
#if ORDER_EMAIL_NOTIFICATIONS_MISSED // the command is found nowhere and nothing tells which notifications it fills (the site has ~30 order notification types)
                .AddCommand<Commands.FillOrderEmailNotificationsMissedCommand>()
#endif
                .AddCommand<Commands.ProcessNorletraPSBioCpfExistsDataCommand>()
                .AddCommand<Commands.CheckOrdersVideoconferencePSBioEnrollWithoutDatavalid>()
                .AddCommand<Commands.InternalAuditDeclineOrRevokeOrders>()
                .AddCommand<Commands.FixEnrollmentOrdersHolderHasCnhCommand>()
                .AddCommand<Commands.FixHolderHasCnhCommand>()
                .AddCommand<Commands.CancelCanceledOrdersEnrollmentTcn>()
                .AddCommand<Commands.FillRegistrationAgentReportTransactionsCommand>()
                .AddCommand<Commands.BackfillHolderNormalizedAlternativeEmailCommand>()
                .AddCommand<Commands.FillRegistrationAgentsCertificateThumbprintCommand>()
                .AddCommand<Commands.SendPreValidationEmailToPendingOrdersCommand>()
                ;

            // Singletons live for the whole process, so none of these should take a scoped service
            // such as a repository in its constructor. Doing so would keep one instance for every
            // request.
            services.AddSingleton<SmsFormatter>();
            services.AddSingleton<OrderQueueService>();
            services.AddSingleton<OrderValidationQueueService>();
            services.AddSingleton<OrderNumberProvider>();
            services.AddSingleton<UrlProvider>();
            services.AddSingleton<IEventLogger, EventLogger>();
            services.AddSingleton<IAmpliaHelperService, AmpliaHelperService>();
            services.AddSingleton<ISerialNumberProvider, SerialNumberProvider>();
            services.AddSingleton<HolderFileTypeService>();
            services.AddSingleton<KeyMediaTypeService>();
            services.AddSingleton<ITempFileProvider, TempFileProvider>();
            services.AddSingleton<SafClientFactory>();
            services.AddSingleton<SafCache>();
            services.AddSingleton<GeolocationCodesCache>();
            services.AddSingleton<OtpConfigProvider>();
            services.AddSingleton<AlertCache>();
            services.AddSingleton<RootConfigurationCache>();

            // Repositórios e serviços orientados ao 'tenant'
            services.AddScoped<RequestContext>();
            // Scoped registrations give one instance per request, or per explicitly created scope,
            // and share it only within that scope.
            services.AddScoped<ScopedModelConverter>();
            services.AddScoped<BlobStorage>();
            services.AddScoped<CertificateTypeRepository>();
            services.AddScoped<OrderRepository>();
            services.AddScoped<HolderRepository>();
            services.AddScoped<UserRepository>();
            services.AddScoped<ServicePlaceRepository>();
            services.AddScoped<CertificationAuthorityRepository>();
            services.AddScoped<RegistrationAuthorityRepository>();
            services.AddScoped<AuthorityService>();
            services.AddScoped<SubscriptionAccessService>();
            services.AddScoped<NotificationRepository>();
            services.AddScoped<SubscriptionAccessRepository>();
            services.AddScoped<EventAnonymizationService>();
            services.AddScoped<RegistrationAgentRepository>();
            services.AddScoped<DeviceRepository>();
            services.AddScoped<HolderTypeRepository>();
            services.AddScoped<CustomerAccountRepository>();
            services.AddScoped<WebhookNotificationRepository>();
            services.AddScoped<StateEntryService>();
            services.AddScoped<PkiBrazilDailyReportService>();
            services.AddScoped<GeolocationService>();
            services.AddScoped<DocumentValidationRepository>();
            services.AddScoped<ExternalBlobStorage>();
            services.AddScoped<VideoconferenceRecordingRepository>();
            services.AddScoped<AcertpixService>();
            services.AddScoped<NorletraBioService>();
            services.AddScoped<BiometricsAuthenticationService>();
            services.AddScoped<CertificateAuthenticationService>();
            services.AddScoped<RootConfigurationService>();
            services.AddScoped<IdentifierEmailAddressService>();
            services.AddScoped<PepRepository>();
            services.AddScoped<PepService>();

            // Serviços
            services.AddScoped<AuthorityService>();
            services.AddScoped<SubscriptionAccessService>();
            services.AddScoped<RegistrationAgentService>();
            services.AddScoped<CertificateTypeService>();
            services.AddScoped<HolderTypeService>();
            services.AddScoped<OrderService>();
            services.AddScoped<HolderService>();
            services.AddScoped<NotificationService>();
            services.AddScoped<OrderTransactionService>();
            services.AddScoped<RegistrationAuthorityService>();
            services.AddScoped<UserService>();
            services.AddScoped<ServicePlaceService>();
            services.AddScoped<SubscriptionService>();
            services.AddScoped<CertificationAuthorityService>();
            services.AddScoped<DeviceService>();
            services.AddScoped<ApiSessionProvider>();
            services.AddScoped<ReportsService>();
            services.AddScoped<FileExportService>();
            services.AddScoped<CustomerAccountService>();
            
            // Para operações que não estão no contexto de uma requisição
            // De onde obter os dados da assinatura.
            services.AddScoped<SettingRepository>();
            services.AddScoped<FileNamesProvider>();

            // Unsubscribe email notifications by title or all emails
            services.AddScoped<EmailUnsubscribeService>();

            services.AddScoped<ISafService, SafService>();
            services.AddScoped<ISuspectService, SuspectService>();
            services.AddScoped<AdssService>();

            // Both checks use the same interface. Resolving IEnumerable<IHealthCheck> yields both
            // in this order, while resolving a single IHealthCheck yields only the last one.
            services.AddScoped<IHealthCheck, AmpliaHealthCheck>();
            services.AddScoped<IHealthCheck, NorletraPSBioHealthCheck>();

            // Webhook
            services.AddScoped<WebhookService>();

            // Service that contacts Application's API
            services.AddScoped<AppRestBioService>();

            // Report
            services.AddScoped<SafReportGenerator>();

            // Serviço que gera a senha OTP admin por pedido
            services.AddScoped<IOrderOtpService, OrderOtpService>();

            services.AddScoped<IOrderOtpRepository, OrderOtpRepository>();

            // Hasher para senha OTP do pedido
            services.AddScoped<Microsoft.AspNetCore.Identity.IPasswordHasher<Entities.Order>, Microsoft.AspNetCore.Identity.PasswordHasher<Entities.Order>>();

            services.AddScoped<NorletraPSBioReportGenerator>();

            // Using the overload that tries to resolve the service (SCOPED) from the local DI container (in this case, the root DI container),
            // which will fail for services not scoped neither singleton.
            services.AddScoped(typeof(IAppDbContext), svcs => svcs.GetRequiredService<AppDbContext>());

            // NORLETRA Bio
            services.AddTransient<NorletraPSBioHttpMessageHandler>();
            // ConfigurePrimaryHttpMessageHandler resolves the handler from the container each time
            // the factory builds a new handler chain. That is why the handler is registered as
            // transient rather than shared.
            services.AddHttpClient<INorletraPSBioService, NorletraPSBioService>()
                .ConfigurePrimaryHttpMessageHandler<NorletraPSBioHttpMessageHandler>();
            // The authenticator is a singleton shared by all NorletraPSBioService instances. Those
            // instances are typed clients created anew on each resolution.
            services.AddSingleton<INorletraPSBioAuthenticator, NorletraPSBioAuthenticator>();
            // This client is used by the authenticator
            services.AddHttpClient(typeof(NorletraPSBioAuthenticator).FullName)
                .ConfigurePrimaryHttpMessageHandler<NorletraPSBioHttpMessageHandler>();

            // RFB Query API
            services.AddTransient<RfbQueryHttpMessageHandler>();
            // Typed clients are transient. Each resolution gets a new RfbQueryService whose
            // HttpClient comes from the factory's pooled handlers.
            services.AddHttpClient<RfbQueryService>()
                .ConfigurePrimaryHttpMessageHandler<RfbQueryHttpMessageHandler>();

            // Ascertia RAS
            services.AddTransient<RasHttpMessageHandler>();
            services.AddHttpClient<RasClientService>()
                .ConfigurePrimaryHttpMessageHandler<RasHttpMessageHandler>();
            // This is a singleton like the NorleTra authenticator, so it outlives every
            // RasClientService instance.
            services.AddSingleton<RasClientAuthenticator>();
            // The client name is the type's full name, namespace included. Renaming or moving
            // RasClientAuthenticator changes this name.
            services.AddHttpClient(typeof(RasClientAuthenticator).FullName)
                .ConfigurePrimaryHttpMessageHandler<RasHttpMessageHandler>();

            #region DataInitializer services 
            services.AddScoped<DataInitializer>();
            // These typed clients use the default primary handler, with no custom message handler.
            services.AddHttpClient<AzureMapsClient>();
            services.AddHttpClient<PortalTransparenciaService>();
            #endregion

            #region Quiz Service
            services.AddScoped<Melsano.AmpliaRegNg.Site.Classes.IssueKeyGenerator>();
            // QuizService is a singleton while IssueKeyGenerator above is scoped, so QuizService
            // cannot receive it through its constructor.
            services.AddSingleton<QuizService>();
            #endregion Quiz Service

            // Document Formats and Flavours
            services.AddCertificateFormatServices();
            services.AddFlavourServices();
            services.AddAcertpixServices();
            services.AddDocumentValidationServices();

            // All three generators are registered so the factory below can resolve whichever one
            // the configuration selects. Only the selected one is built.
            services.AddScoped<StandardDocumentGenerator>();

            services.AddScoped<CaldeniaDocumentGenerator>();

            services.AddScoped<AlladexDocumentGenerator>();

            // The generator is picked per scope from AppGeneralConfig.DocumentGenerator.
            // IOptions<T> keeps its first value, so changing the setting takes effect only after a
            // restart. A value with no case here throws NotImplementedException when
            // IDocumentGenerator is first resolved, not at startup.
            services.AddScoped<IDocumentGenerator>(svcs => svcs.GetRequiredService<IOptions<AppGeneralConfig>>().Value.DocumentGenerator switch
            {
                DocumentGenerators.Standard => svcs.GetRequiredService<StandardDocumentGenerator>(),
                DocumentGenerators.Caldenia  => svcs.GetRequiredService<CaldeniaDocumentGenerator>(),
                DocumentGenerators.Alladex     => svcs.GetRequiredService<AlladexDocumentGenerator>(),
                _ => throw new NotImplementedException()
            });

            return services;
        }
    }
}
