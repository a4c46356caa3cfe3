/*
 * Runs DocumentIntegrityCheckService as a Hangfire background job queued through Enqueue.
 */
using Hangfire;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

using BaseJob = Melsano.Spa.Engine.Jobs.BaseJob;

namespace Melsano.TelreTo.Site.Jobs;

/// <summary>
/// This is Hangfire's own attribute on the class: a run that cannot take the lock within one second
/// fails instead of running alongside another.
/// </summary>
[DisableConcurrentExecution(timeoutInSeconds: 1)]
public class DocumentIntegrityCheckJob : BaseJob
{
	private DocumentIntegrityCheckService documentIntegrityCheckService;

	public DocumentIntegrityCheckJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			DocumentIntegrityCheckService documentIntegrityCheckService) : base(loggerFactory, executionLocator)
	{
		this.documentIntegrityCheckService = documentIntegrityCheckService;
	}

	public static void Enqueue()
	{
		BackgroundJob.Enqueue<DocumentIntegrityCheckJob>(j => j.RunAsync(JobCancellationToken.Null));
	}

	/// <summary>
	/// The service's RunAsync is passed directly as the body, with an empty key and true as the
	/// final argument.
	/// </summary>
	public Task RunAsync(IJobCancellationToken jct) =>
		base.RunAsync(string.Empty, jct, documentIntegrityCheckService.RunAsync, true);
}
