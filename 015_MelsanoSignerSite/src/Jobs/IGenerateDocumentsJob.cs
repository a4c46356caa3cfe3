/*
 * Critical-queue job that gets a single attempt: with Attempts 0 and the Delete action, a failed
 * run is removed instead of being kept in the failed state, so nothing is left to requeue.
 */
using Hangfire;
using Melsano.Signer.Api.Documents;

namespace Melsano.Signer.Site.Jobs;

[Queue(HangfireQueues.Critical)]
public interface IGenerateDocumentsJob
{
    [AutomaticRetry(Attempts = 0, OnAttemptsExceeded = AttemptsExceededAction.Delete)]
    Task RunAsync(GenerateDocumentsRequest request, Guid documentGenerationId, IJobCancellationToken jct);
}
