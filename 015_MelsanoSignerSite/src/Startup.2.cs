/*
 * Sets up the signer site at start-up in two parts. Configure builds the request pipeline in a
 * fixed order: custom middlewares, then rate limiting, then the SPA engine with optional extra
 * endpoint mappings. The nested AppInitializer does the one-time start-up work when Run is called.
 * It registers the Hangfire recurring jobs if background processing is enabled, then stops
 * start-up if the PKI SDK license is missing. Otherwise it sets the SDK time zone and starts
 * certificate warm-up in the background.
 */
using System;
using System.Threading.Tasks;
using Hangfire;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Pki;
using Melsano.Pki.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services.PolicyMappers;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.Signer.Site;

public class Startup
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
        
        // The three custom middlewares run in this order on every request, ahead of rate limiting
        // and the SPA endpoints.
        app.UseMiddleware<RedirectsMiddleware>();
        app.UseMiddleware<SwaggerInjectJavascriptMiddleware>();
        app.UseMiddleware<NoIndexMiddleware>();
        
        // Must come after the custom middlewares and before endpoint mapping in UseMelsanoSpa, or
        // the limiter policies would not apply to the mapped endpoints.
        app.UseRateLimiter();

        // Stays null when the custom static page is disabled, in which case UseMelsanoSpa
        // receives no extra endpoint mappings.
        Action<Microsoft.AspNetCore.Routing.IEndpointRouteBuilder> custonActions = null;

        if (Configuration.IsCustomStaticPageEnabled())
        {
            // The root path is routed to Home/Index with no authorization requirement, while the
            // controllers mapped by MapControllers require authorization.
            custonActions = endpoints =>
            {
                endpoints.MapControllerRoute(name: "default", pattern: "/", new { controller = "Home", action = "Index" });
                endpoints.MapControllers().RequireAuthorization();
            };
        }
        app.UseMelsanoSpa(custonActions);
    }
    
    private void ConfigureMelsanoSpa(MelsanoSpaOptions options)
    {
        options.ProductName = "Melsano Signer";
        options.SpaDevelopmentServerPort = 4222;
        // Defaults to true when the general section has no PublicUploadEnabled value.
        options.PublicUploadEnabled = Configuration.GetGeneralSection().GetValue("PublicUploadEnabled", true);
    }

    private void ConfigureRateLimiter(RateLimiterOptions options)
    {
        // Policies are built from the RateLimiter configuration section.
        SignerRateLimiterPolicies.AddPolicies(options, Configuration.GetSection("RateLimiter"));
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
            #region Background Jobs
            // When ProcessBackgroundJobs is false, no recurring job is added or updated here.
            if (generalConfig.Value.ProcessBackgroundJobs)
            {
                logger.LogInformation("Initializing recurring jobs");
                RecurringJob.AddOrUpdate<ICheckInvoicesToCloseJob>(RecurringJobs.CloseInvoices.ToString(),
    j => j.RunAsync(JobCancellationToken.Null),
                    "*/5 * * * *",
                    timeZone: businessHoursConfig.Value.TimeZone);


                RecurringJob.AddOrUpdate<IPaymentGatewayJob>(RecurringJobs.FetchInvoices.ToString(),
                    j => j.RunCheckGatewayInvoice(JobCancellationToken.Null),
                    "*/5 * * * *");


                RecurringJob.AddOrUpdate<IReceiptGatewayJob>(RecurringJobs.FetchReceipts.ToString(),
                    j => j.RunCheckReceipts(JobCancellationToken.Null),
                    "*/5 * * * *");


                // Runs daily at 02:00. The cleanup jobs below are staggered at 02:10, 02:20 and
                // 03:30.
                RecurringJob.AddOrUpdate<IReminderJob>(RecurringJobs.ScheduleReminders.ToString(),
                    j => j.RunAsync(JobCancellationToken.Null),
                    "0 2 * * *");

                RecurringJob.AddOrUpdate<INotificationCleanupJob>(RecurringJobs.NotificationCleanup.ToString(),
                    j => j.RunAsync(JobCancellationToken.Null),
                    "10 2 * * *");

                // Runs at midnight in the business-hours time zone, which is passed positionally
                // as the time-zone argument.
                RecurringJob.AddOrUpdate<ISynchronizeIdentifiersJob>(RecurringJobs.SynchronizeIdentifiers.ToString(),
                    j => j.RunAsync(JobCancellationToken.Null),
                    "0 0 * * *", businessHoursConfig.Value.TimeZone);

                RecurringJob.AddOrUpdate<ICleanupFailedHangfireJobsJob>(RecurringJobs.CleanupFailedHangfireJobs.ToString(),
    j => j.RunAsync(JobCancellationToken.Null),
                    "20 2 * * *");

                RecurringJob.AddOrUpdate<ICloudSignatureSessionCleanupJob>(RecurringJobs.CloudSignatureSessionCleanup.ToString(),
                    j => j.RunAsync(JobCancellationToken.Null),
                    "30 3 * * *");
            }
            #endregion

            // This check runs after the jobs are registered, so a missing license aborts start-up
            // with the jobs already added.
            if (PkiInfo.License == null)
            {
                logger.LogError("PKI SDK License was not loaded successfully");
                throw new Exception("The PKI SDK license was not configured or is invalid");
            }

            // The SDK-wide time zone is set before the warm-up validations start.
            PkiConfig.TimeZoneInfo = generalConfig.Value.GetDefaultTimeZoneInfo();
            
            LoadWarmupCertificates();
        }

        private void LoadWarmupCertificates()
        {
            var warmupCertificates = validationWarmupConfig.Value?.Certificates;
            // A null configuration, a null list and an empty list all skip warm-up without
            // logging.
            if (warmupCertificates == null || warmupCertificates.Count < 1)
            {
                return;
            }

            logger.LogInformation($"Loading warmup for {warmupCertificates.Count} certificate(s)");

            foreach (var certificate in warmupCertificates)
            {
                // Each certificate gets its own thread-pool task, which Run does not await, so
                // start-up continues at once. A decode or validation failure is only logged as a
                // warning.
                Task.Run(() =>
                {
                    try
                    {
                        PKCertificate cert = PKCertificate.Decode(certificate);
                        cert.Validate(new TrustAllArbitrator());
                        
                        logger.LogDebug("PKI SDK warm-up completed for certificate: {Certificate}", certificate);
                    }
                    catch (Exception e)
                    {
                        logger.LogWarning(e, "Error on PKI SDK warm-up for certificate: {Certificate}", certificate);
                    }
                });
            }
        }
    }
}
