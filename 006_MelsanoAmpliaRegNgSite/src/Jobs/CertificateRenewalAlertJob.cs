/*
 * Hangfire job that creates certificate renewal alert notifications for issued orders whose
 * certificates are close to expiry or expired only recently. RunAsync wraps the work in BaseJob's
 * run with checkpoint tracing. runAsync goes through the configured day counts, queries the
 * matching orders, inserts one Notification per order and then enqueues each notification through
 * the job scheduler. Time comes from the injected ITimeProvider, and the window bounds that do not
 * depend on the day count are computed once per run.
 */
using System.Threading.Tasks;
using Hangfire;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Jobs
{
	public partial class CertificateRenewalAlertJob : BaseJob
	{
		private readonly IAppDbContext dbContext;
		private readonly IOptions<GeneralConfig> generalConfig;
		private readonly IOptions<CertificateRenewalAlertConfig> certificateRenewalConfig;
		private readonly IJobScheduler jobScheduler;
        private readonly ITimeProvider timeProvider;
        public CertificateRenewalAlertJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			IAppDbContext dbContext,
			IOptions<GeneralConfig> generalConfig,
			IOptions<CertificateRenewalAlertConfig> certificateRenewalConfig,
			IJobScheduler jobScheduler,
            ITimeProvider timeProvider) : base(loggerFactory, executionLocator)
		{
			this.dbContext = dbContext;
			this.generalConfig = generalConfig;
			this.certificateRenewalConfig = certificateRenewalConfig;
			this.jobScheduler = jobScheduler;
            this.timeProvider = timeProvider;
        }
        /// <summary>
        /// Hangfire runs only one instance of this job at a time; the argument is the timeout in
        /// seconds for waiting on that lock.
        /// </summary>
        [DisableConcurrentExecution(1)]
		public Task RunAsync(IJobCancellationToken jct)
		{
			return base.RunAsync(batchId: null, jct, ct => runAsync(ct), traceCheckpoints: true);
		}
			/// <summary>
		/// For each configured day count, the issued orders whose certificate expires within that many
		/// days (and not longer ago than MaxExpiration) and that got no renewal alert within
		/// MinNotificationPeriod get one, at most NotificationBatchSize per day count.
		/// </summary>
		private async Task runAsync(CancellationToken ct)
		{
			var config = certificateRenewalConfig.Value;
			var now = timeProvider.Now;
			var issuedCode = OrderStatus.Issued.GetCode();
			var alertCode = NotificationTypes.CertificationRenewalAlert.GetCode();
			// These bounds are converted to UTC for comparison with the Utc columns; for example,
			// a MaxExpiration of 30 days admits certificates that expired up to 30 days before
			// now.
			var lastAlertLimit = (now - config.MinNotificationPeriod).UtcDateTime;
			var oldestExpiration = (now - config.MaxExpiration).UtcDateTime;
			// The largest window runs first. With days 30 and 7, an order expiring in 5 days is
			// alerted and saved on the 30 pass, and the recent-notification check then excludes it
			// on the 7 pass, as long as MinNotificationPeriod is positive.
			foreach (var days in config.EmailScheduleDaysList.OrderByDescending(d => d))
			{
				var expirationLimit = now.AddDays(days).UtcDateTime;
				var orders = await dbContext.Orders
					.Where(o => o.StatusCode == issuedCode
						&& o.CertificateValidityEndDateUtc != null
						&& o.CertificateValidityEndDateUtc <= expirationLimit
						&& o.CertificateValidityEndDateUtc >= oldestExpiration
						&& !dbContext.Notifications.Any(n => n.OrderId == o.Id && n.TypeCode == alertCode && n.CreationDateUtc >= lastAlertLimit))
					.OrderBy(o => o.CertificateValidityEndDateUtc)
					.Take(config.NotificationBatchSize)
					.ToListAsync(ct);
				var notifications = orders.Select(o => new Notification
				{
					Id = Guid.NewGuid(),
					CreationDate = now,
					OrderId = o.Id,
					Type = NotificationTypes.CertificationRenewalAlert,
				}).ToList();
				dbContext.Notifications.AddRange(notifications);
				// Saving before enqueueing means each notification is already stored when it is
				// scheduled, and the next day-count pass can see it.
				await dbContext.SaveChangesAsync(ct);
				notifications.ForEach(n => n.Enqueue(jobScheduler));
			}
		}
	}
}
