/*
 * A Hangfire job on the low queue that works per document, with an optional flow action id to
 * exclude, or per flow action.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

[Queue("low")]
public interface ICancelTelrivikSessionsJob
{
    Task RunForDocumentAsync(Guid subscriptionId, Guid documentId, Guid? excludingFlowActionId, IJobCancellationToken jct);
    Task RunForFlowActionAsync(Guid subscriptionId, Guid flowActionId, IJobCancellationToken jct);
}
