/*
 * Hangfire contract on the low queue that cancels Telrivik sessions either per document,
 * optionally excluding one flow action, or per flow action.
 */
using System;
using System.Threading.Tasks;
using Hangfire;

namespace Melsano.Signer.Site.Jobs
{
    [Queue("low")]
    public interface ICancelTelrivikSessionsJob
    {
        Task RunForDocumentAsync(Guid subscriptionId, Guid documentId, Guid? excludingFlowActionId, IJobCancellationToken jct);

        Task RunForFlowActionAsync(Guid subscriptionId, Guid flowActionId, IJobCancellationToken jct);
    }
}
