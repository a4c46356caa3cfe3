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
        /// Only one run at a time; a second run waits up to 1 second for the lock before failing.
        /// </summary>
        [DisableConcurrentExecution(1)]
		public Task RunAsync(IJobCancellationToken jct)
		{
			// The job takes no arguments, so there is no batch id to trace a run under.
			return base.RunAsync(batchId: null, jct, ct => runAsync(ct), traceCheckpoints: true);
		}
	}
}
