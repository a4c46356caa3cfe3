using Hangfire;
using Melsano.Spa.Engine.Services;

namespace Melsano.AmpliaRegNg.Site.Jobs;

/// <summary>
/// The engine's job base with the run options the site's jobs name: the run's label (batchId or versionInfo),
/// saveChanges, traceCheckpoints, autoDisableOnError and preventMultipleExecution. The jobs save their own changes
/// and every job is logged, run and retried as the engine does it, so the options carry no further behaviour here.
/// </summary>
public abstract class BaseJob : Melsano.Spa.Engine.Jobs.BaseJob
{
	protected BaseJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator) : base(loggerFactory, executionLocator)
	{
	}

	protected Task RunAsync(string? batchId, IJobCancellationToken? jct, Func<CancellationToken, Task> work,
		bool traceCheckpoints = false, bool autoDisableOnError = false, bool preventMultipleExecution = false)
		=> base.RunAsync(batchId, jct, work);

	protected Task RunAsync(string? versionInfo, IJobCancellationToken? jct, Func<CancellationToken, Task> work, bool saveChanges)
		=> base.RunAsync(versionInfo, jct, work);
}
