using Hangfire;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Payments;
using Melsano.Signer.Site.Services.Payments.Settings;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs
{
	/// <summary>
	/// Job like cron that check the contracted invoices that should to be close.
	/// </summary>
	public class CheckInvoicesToCloseJob : BaseJob, ICheckInvoicesToCloseJob
	{
		private readonly AppDbContext dbContext;
		private readonly IOptions<BillingConfig> billingConfig;
		private readonly IPaymentGatewaySettingsProvider paymentGatewaySettings;
		private readonly PaymentGatewayService paymentGatewayService;
		private readonly IOptions<GeneralConfig> generalConfig;
		private readonly ITimeService timeService;
		private readonly ILogger<CheckInvoicesToCloseJob> logger;
		private readonly BusinessHoursConfig businessHoursConfig;
		private readonly AppGeneralConfig appGeneralConfig;
		private readonly IJobScheduler jobScheduler;
		/// <summary>
		/// Fewer invoices are scheduled per run during business hours (20) than outside them (100).
		/// The chosen count is passed to ScheduleManyIfNotHasJobsInQueueAsync.
		/// </summary>
		private readonly int numberOfJobsOnBusinessHours = 20;
		private readonly int numberOfJobsNotOnBusinessHours = 100;

		public CheckInvoicesToCloseJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			AppDbContext dbContext,
			IOptions<BusinessHoursConfig> businessHoursConfig,
			IOptions<AppGeneralConfig> appGeneralConfig,
			IOptions<BillingConfig> billingConfig,
			IPaymentGatewaySettingsProvider paymentGatewaySettings,
			PaymentGatewayService paymentGatewayService,
			IOptions<GeneralConfig> generalConfig,
			ITimeService timeService,
			IJobScheduler jobScheduler,
			ILogger<CheckInvoicesToCloseJob> logger) 
			: base(loggerFactory, executionLocator)
		{
			this.dbContext = dbContext;
			this.jobScheduler = jobScheduler;
			this.billingConfig = billingConfig;
			this.paymentGatewaySettings = paymentGatewaySettings;
			this.paymentGatewayService = paymentGatewayService;
			this.generalConfig = generalConfig;			
			this.timeService = timeService;
			this.logger = logger;
			this.businessHoursConfig = businessHoursConfig.Value;
			this.appGeneralConfig = appGeneralConfig.Value;
		}

		/// <summary>
		/// Launch the CheckInvoicesToCloseJob.
		/// It finds contracted invoices that could to be close later.
		/// </summary>
		public async Task RunAsync(IJobCancellationToken jct) => await base.RunAsync(nameof(CheckInvoicesToCloseJob), jct,
			(ct) => runAsync(ct), true);

		private async Task runAsync(CancellationToken ct)
		{
			// All matching invoices are loaded at once, with no limit. Only their Ids go on to the
			// scheduler. An invoice is closed once its month is over in the default time zone.
			var now = timeService.GetDateNow().ToDefaultTimeZone(generalConfig);
			var openCode = Api.InvoiceStatus.Open.GetCode();
			var invoices = await dbContext.Invoices
				.Where(x => x.StatusCode == openCode)
				.Where(x => x.Year < now.Year || (x.Year == now.Year && x.Month < now.Month))
				.ToListAsync(ct);

			// Check if the current time is on business hours
			var numberOfJobs = businessHoursConfig.IsNowBusinessHour() ? numberOfJobsOnBusinessHours : numberOfJobsNotOnBusinessHours;

			// Each selected invoice Id is scheduled as a CloseInvoiceJob.
			var jobTypes = new List<Type>
			{
				typeof(CloseInvoiceJob),
			};

			logger.LogInformation($"Found {invoices.Count} invoices to close");
			// The gateway's close-invoice delay becomes the delay handed to the scheduler alongside the batch.
			var delay = TimeSpan.FromSeconds(paymentGatewayService.CloseInvoiceJobDelayInSeconds);

			await jobScheduler.ScheduleManyIfNotHasJobsInQueueAsync(invoices.Select(x => x.Id), jobTypes, numberOfJobs, delay);
		}
	}
}
