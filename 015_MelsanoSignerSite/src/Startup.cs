using Hangfire;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services.PolicyMappers;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace Melsano.Signer.Site
{
    /// <summary>
    /// Startup wires the request pipeline. AppInitializer schedules jobs and checks the PKI
    /// licence.
    /// </summary>
    public partial class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, ILogger<Startup> logger)
        {
            logger.LogDebug("Configuring app");

            // Middleware runs in registration order. A request that these three end without
            // calling the next one never reaches UseRateLimiter and is not counted.
            app.UseMiddleware<RedirectsMiddleware>();
#if SWAGGER_INJECT_JAVASCRIPT // SwaggerInjectJavascriptMiddleware is written nowhere, and the code does not tell the script it puts into the API documentation page
            app.UseMiddleware<SwaggerInjectJavascriptMiddleware>();
#endif
            app.UseMiddleware<NoIndexMiddleware>();
            app.UseRateLimiter();

            // This stays null unless the custom static page is enabled, so these two routes exist
            // only in that case.
            Action<IEndpointRouteBuilder> endpointConfiguration = null;

            if (Configuration.IsCustomStaticPageEnabled())
            {
                endpointConfiguration = endpoints =>
                {
                    endpoints.MapControllerRoute(name: "default", pattern: "/", defaults: new { controller = "Home", action = "Index" });
                    // Only this controllers mapping gets RequireAuthorization. The "/" route above
                    // is not given it here.
                    endpoints.MapControllers().RequireAuthorization();
                };
            }

            app.UseMelsanoSpa(endpointConfiguration);
        }

        /// <summary>
        /// This sets SPA options. 4222 is the port for the SPA development server.
        /// </summary>
        private void configureSpaOptions(MelsanoSpaOptions options)
        {
            options.ProductName = "Melsano Signer";
            options.SpaDevelopmentServerPort = 4222;
            // The value defaults to true when the key is absent.
            options.PublicUploadEnabled = Configuration.GetGeneralSection().GetValue<bool>("PublicUploadEnabled", true);
        }

        private void configureRateLimiter(Microsoft.AspNetCore.RateLimiting.RateLimiterOptions options)
        {
            // A missing RateLimiter section yields null, so a default RateLimiterConfig is used.
            var rateLimiterConfig = Configuration.GetSection("RateLimiter").Get<RateLimiterConfig>()
                ?? new RateLimiterConfig();

            SignerRateLimiterPolicies.AddPolicies(options, rateLimiterConfig);
        }

        public class AppInitializer : IApplicationInitializer
        {
            private readonly ILogger<AppInitializer> logger;
            private readonly IOptions<ValidationWarmupConfig> validationWarmupConfig;
            private readonly IOptions<BusinessHoursConfig> businessHoursConfig;
            private readonly IOptions<GeneralConfig> generalConfig;
            public AppInitializer(
                ILogger<AppInitializer> logger,
                IOptions<ValidationWarmupConfig> validationWarmupConfig,
                IOptions<BusinessHoursConfig> businessHoursConfig,
                IOptions<GeneralConfig> generalConfig)
            {
                this.logger = logger;
                this.validationWarmupConfig = validationWarmupConfig;
                this.businessHoursConfig = businessHoursConfig;
                this.generalConfig = generalConfig;
            }

            public void Run()
            {
                // Registration happens only on instances with ProcessBackgroundJobs set. Skipping
                // it does not delete recurring jobs already stored in Hangfire.
                if (generalConfig.Value.ProcessBackgroundJobs)
                {
                    logger.LogInformation("Initializing recurring jobs");

                    // Job ids come from the enum names. Renaming a member adds a new recurring job
                    // and leaves the old id scheduled.
                    RecurringJob.AddOrUpdate<ICheckInvoicesToCloseJob>(
                        RecurringJobs.CloseInvoices.ToString(),
                        x => x.RunAsync(JobCancellationToken.Null),
                        "*/5 * * * *",
                        new RecurringJobOptions
                        {
                            TimeZone = businessHoursConfig.Value.TimeZone
                        }
                    );
                    // Jobs without RecurringJobOptions use Hangfire's default time zone (UTC). So
                    // the daily cleanups run at fixed UTC times, staggered 02:00, 02:10, 02:20,
                    // 03:30, 03:40, 03:45 and 03:50.
                    RecurringJob.AddOrUpdate<IPaymentGatewayJob>(
                        RecurringJobs.FetchInvoices.ToString(),
                        x => x.RunCheckGatewayInvoice(JobCancellationToken.Null),
                        "*/5 * * * *"
                    );
                    RecurringJob.AddOrUpdate<IReceiptGatewayJob>(
                        RecurringJobs.FetchReceipts.ToString(),
                        x => x.RunCheckReceipts(JobCancellationToken.Null),
                        "*/5 * * * *"
                    );

                    RecurringJob.AddOrUpdate<IReminderJob>(
                        RecurringJobs.ScheduleReminders.ToString(),
                        x => x.RunAsync(JobCancellationToken.Null),
                        "0 2 * * *"
                    );
                    RecurringJob.AddOrUpdate<INotificationCleanupJob>(
                        RecurringJobs.NotificationCleanup.ToString(),
                        x => x.RunAsync(JobCancellationToken.Null),
                        "10 2 * * *"
                    );
                    // This runs at midnight in the business-hours time zone, not UTC.
                    RecurringJob.AddOrUpdate<ISynchronizeIdentifiersJob>(
                        RecurringJobs.SynchronizeIdentifiers.ToString(),
                        x => x.RunAsync(JobCancellationToken.Null),
                        "0 0 * * *",
                        new RecurringJobOptions
                        {
                            TimeZone = businessHoursConfig.Value.TimeZone
                        }
                    );
                    RecurringJob.AddOrUpdate<ICleanupFailedHangfireJobsJob>(
                        RecurringJobs.CleanupFailedHangfireJobs.ToString(),
                        x => x.RunAsync(JobCancellationToken.Null),
                        "20 2 * * *"
                    );
                    RecurringJob.AddOrUpdate<ICloudSignatureSessionCleanupJob>(
                        RecurringJobs.CloudSignatureSessionCleanup.ToString(),
                        x => x.RunAsync(JobCancellationToken.Null),
                        "30 3 * * *"
                    );
                    // This runs at 08:00 in the business-hours time zone.
                    RecurringJob.AddOrUpdate<ICheckInstanceSignatureCertificateExpirationJob>(
                        RecurringJobs.CheckInstanceSignatureCertificateExpiration.ToString(),
                        x => x.RunAsync(JobCancellationToken.Null),
                        "0 8 * * *",
                        new RecurringJobOptions
                        {
                            TimeZone = businessHoursConfig.Value.TimeZone
                        }
                    );
                    RecurringJob.AddOrUpdate<IWebhookDeliveryCleanupJob>(
                        RecurringJobs.WebhookDeliveryCleanup.ToString(),
                        x => x.RunAsync(JobCancellationToken.Null),
                        "40 3 * * *"
                    );
                    RecurringJob.AddOrUpdate<IWebhookSettingsImportJob>(
                        RecurringJobs.WebhookSettingsImport.ToString(),
                        x => x.RunAsync(JobCancellationToken.Null),
                        "50 3 * * *"
                    );
                    // This runs every 15 minutes.
                    RecurringJob.AddOrUpdate<IWebhookUnavailabilityAlertJob>(
                        RecurringJobs.WebhookUnavailabilityAlert.ToString(),
                        x => x.RunAsync(JobCancellationToken.Null),
                        "*/15 * * * *"
                    );
                    RecurringJob.AddOrUpdate<IPaymentGatewayOperationCleanupJob>(
                        RecurringJobs.PaymentGatewayOperationCleanup.ToString(),
                        x => x.RunAsync(JobCancellationToken.Null),
                        "45 3 * * *"
                    );
                }

                // The check comes after job registration, so the jobs are already stored when this
                // throws and aborts startup.
                if (Melsano.Pki.Util.PkiInfo.License == null)
                {
                    logger.LogError("PKI SDK License was not loaded successfully");
                    throw new Exception("The PKI SDK license was not configured or is invalid");
                }

                // The PKI time zone is set before the warm-up, so the warm-up validations already
                // use it.
                Pki.PkiConfig.TimeZoneInfo = generalConfig.Value.GetDefaultTimeZoneInfo();

                loadWarmupCertificates();
            }

            private void loadWarmupCertificates()
            {
                var certificates = validationWarmupConfig.Value?.Certificates;
                // A missing section, a null list or an empty list skips the warm-up.
                if (certificates == null || certificates.Count < 1)
                    return;

                logger.LogInformation($"Loading warmup for {certificates.Count} certificate(s)");
                foreach (var certificate in certificates)
                {
                    // Each certificate runs on its own task and nothing awaits it. Run returns
                    // before these finish, and failures only reach the log.
                    Task.Run(() =>
                    {
                        try
                        {
                            var pkCert = Pki.PKCertificate.Decode(certificate);
                            // The validation result is discarded. Any exception is logged as a
                            // warning and never stops startup.
                            pkCert.Validate(new TrustAllArbitrator());
                            logger.LogDebug("PKI SDK warm-up completed for certificate: {Certificate}", certificate);
                        }
                        catch (Exception ex)
                        {
                            logger.LogWarning(ex, "Error on PKI SDK warm-up for certificate: {Certificate}", certificate);
                        }
                    });
                }
            }
        }
    }
}
