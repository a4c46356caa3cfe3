/*
 * Processes a bio enrollment batch in steps as Hangfire jobs. Each run makes one call to the batch
 * service and, if the service reports the batch has not ended, enqueues another run for the same
 * batch id.
 */
using Hangfire;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.TelreTo.Site.Jobs;

public class BioEnrollmentBatchJob : BaseJob
{
    private readonly BioEnrollmentBatchService service;

    public BioEnrollmentBatchJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        BioEnrollmentBatchService service) : base(loggerFactory, executionLocator)
    {
        this.service = service;
    }

    public static void Enqueue(Guid batchId) =>
        BackgroundJob.Enqueue<BioEnrollmentBatchJob>(j => j.RunAsync(batchId, JobCancellationToken.Null));

    [CustomDisableConcurrentExecution(1, DistinguishByArguments = true)]
    public Task RunAsync(Guid batchId, IJobCancellationToken jct) =>
        RunAsync(
            loggingScopeId: $"{batchId}",
            jct,
            ct => this.runAsync(batchId, ct),
            unhandledExceptionSwallowed: true
        );

    private async Task runAsync(Guid batchId, CancellationToken ct)
    {
        var result = await this.service.ProcessAsync(batchId, ct);
        if (!result.Ended)
        {
            // Chaining a new job carries on with the batch; the first run whose result has Ended
            // stops the chain.
            Enqueue(batchId);
        }
    }
}
