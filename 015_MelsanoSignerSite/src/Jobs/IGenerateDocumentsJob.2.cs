/*
 * Document generation on the critical queue with no retries; because OnAttemptsExceeded is Delete,
 * a failing run is deleted rather than kept in the failed list.
 */
using System;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Signer.Api.Documents;

namespace Melsano.Signer.Site.Jobs
{
    [Queue("critical")]
    public interface IGenerateDocumentsJob
    {
        [AutomaticRetry(Attempts = 0, OnAttemptsExceeded = AttemptsExceededAction.Delete)]
        Task RunAsync(GenerateDocumentsRequest request, Guid documentGenerationId, IJobCancellationToken jct);
    }
}
