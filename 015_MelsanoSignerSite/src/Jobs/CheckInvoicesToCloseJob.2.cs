/*
 * Entry point of the invoice-closing check: RunAsync runs runAsync through the base job runner
 * under a fixed key. The constructor stores the billing, payment gateway, Iugu and general
 * options, a time service and a job scheduler in fields shared by the rest of this partial class.
 * Business hours and app general settings are unwrapped once at construction, while the other
 * options stay wrapped until they are read.
 */
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Hangfire;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs
{
    public partial class CheckInvoicesToCloseJob : Melsano.Spa.Engine.Jobs.BaseJob, ICheckInvoicesToCloseJob
    {
        private readonly AppDbContext dbContext;
        private readonly IOptions<BillingConfig> billingConfig;
        private readonly IOptions<PaymentGatewayConfig> paymentGatewayConfig;
        private readonly IOptions<IuguConfig> iuguConfig;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly ITimeService timeService;
        private readonly ILogger<CheckInvoicesToCloseJob> logger;
        private readonly BusinessHoursConfig businessHoursConfig;
        private readonly AppGeneralConfig appGeneralConfig;
        private readonly Melsano.Spa.Engine.Services.IJobScheduler jobScheduler;
        /// <summary>
        /// Fixed counts that configuration does not set: 20 goes with the business-hours name and
        /// 100 with the other.
        /// </summary>
        private readonly int numberOfJobsOnBusinessHours = 20;
        private readonly int numberOfJobsNotOnBusinessHours = 100;

        public CheckInvoicesToCloseJob(
            ILoggerFactory loggerFactory,
            Melsano.Spa.Engine.Services.IExecutionLocator executionLocator,
            AppDbContext dbContext,
            IOptions<BusinessHoursConfig> businessHoursConfig,
            IOptions<AppGeneralConfig> appGeneralConfig,
            IOptions<BillingConfig> billingConfig,
            IOptions<PaymentGatewayConfig> paymentGatewayConfig,
            IOptions<IuguConfig> iuguConfig,
            IOptions<GeneralConfig> generalConfig,
            ITimeService timeService,
            Melsano.Spa.Engine.Services.IJobScheduler jobScheduler,
            ILogger<CheckInvoicesToCloseJob> logger
            )
            : base(loggerFactory, executionLocator)
        {
            this.dbContext = dbContext;
            this.jobScheduler = jobScheduler;
            this.billingConfig = billingConfig;
            this.paymentGatewayConfig = paymentGatewayConfig;
            this.iuguConfig = iuguConfig;
            this.generalConfig = generalConfig;
            this.timeService = timeService;
            this.logger = logger;
            // Only the values read here are kept, so this instance works from this one read of
            // both settings.
            this.businessHoursConfig = businessHoursConfig.Value;
            this.appGeneralConfig = appGeneralConfig.Value;
        }

        public async Task RunAsync(IJobCancellationToken jct)
        {
            // The key is the class name and not an id, so every run of this job shares the same
            // key.
            await RunAsync(
                nameof(CheckInvoicesToCloseJob),
                jct,
                async ct =>
                {
                    await runAsync(ct);
                },
                true);
        }
    }
}
