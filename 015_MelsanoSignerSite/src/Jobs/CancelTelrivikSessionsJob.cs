/*
 * Cancels Telrivik sessions in a background job, either for a whole document, optionally excluding
 * one flow action, or for a single flow action. Each public method wraps its work in the base
 * RunAsync and delegates to TelrivikSessionCancellationService.
 */
using Hangfire;
using Melsano.Signer.Site.Services.Integrations.Telrivik;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

public class CancelTelrivikSessionsJob : BaseJob, ICancelTelrivikSessionsJob
{
    private readonly TelrivikSessionCancellationService telrivikSessionCancellationService;

    public CancelTelrivikSessionsJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        TelrivikSessionCancellationService telrivikSessionCancellationService)
        : base(loggerFactory, executionLocator)
    {
        this.telrivikSessionCancellationService = telrivikSessionCancellationService;
    }

    public async Task RunForDocumentAsync(Guid subscriptionId, Guid documentId, Guid? excludingFlowActionId, IJobCancellationToken jct)
    {
        // The run is identified by the document id as a string; excludingFlowActionId is passed to
        // the service unchanged, null included.
        await RunAsync(documentId.ToString(), jct, async ct => await runForDocumentAsync(subscriptionId, documentId, excludingFlowActionId, ct));
    }

    public async Task RunForFlowActionAsync(Guid subscriptionId, Guid flowActionId, IJobCancellationToken jct)
    {
        // Here the run is identified by flowActionId, unlike the document variant, which uses
        // documentId.
        await RunAsync(flowActionId.ToString(), jct, async ct => await runForFlowActionAsync(subscriptionId, flowActionId, ct));
    }

    private async Task runForDocumentAsync(Guid subscriptionId, Guid documentId, Guid? excludingFlowActionId, CancellationToken ct)
    {
        await telrivikSessionCancellationService.CancelSessionsForDocumentAsync(subscriptionId, documentId, excludingFlowActionId);
    }

    private async Task runForFlowActionAsync(Guid subscriptionId, Guid flowActionId, CancellationToken ct)
    {
        await telrivikSessionCancellationService.CancelSessionForFlowActionAsync(subscriptionId, flowActionId);
    }
}
