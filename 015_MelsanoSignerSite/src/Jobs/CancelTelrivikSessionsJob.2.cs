/*
 * Exposes two session-cancellation jobs: one cancels the sessions of a flow document, optionally
 * leaving one flow action's session alone, and the other cancels the session of a single flow
 * action. Each public entry runs through the base RunAsync, keyed by the id it targets. A private
 * method then forwards the ids to TelrivikSessionCancellationService.
 */
using Hangfire;
using Melsano.Signer.Site.Services.Integrations.Telrivik;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs
{
    /// <summary>
    /// Job responsible for cancelling TELRIVIK sessions.
    /// </summary>
    public class CancelTelrivikSessionsJob : Melsano.Spa.Engine.Jobs.BaseJob, ICancelTelrivikSessionsJob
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
        
        /// <summary>
        /// Cancels TELRIVIK sessions for a flow document.
        /// </summary>
        public async Task RunForDocumentAsync(Guid subscriptionId, Guid documentId, Guid? excludingFlowActionId, IJobCancellationToken jct)
        {
            // Runs are keyed by document id. The subscription id and the excluded flow action are
            // only passed through to the service.
            await RunAsync(
                documentId.ToString(),
                jct,
                async ct =>
                {
                    await runForDocumentAsync(subscriptionId, documentId, excludingFlowActionId, ct);
                },
                true);
        }

        /// <summary>
        /// Cancels an TELRIVIK session for a flow action.
        /// </summary>
        public async Task RunForFlowActionAsync(Guid subscriptionId, Guid flowActionId, IJobCancellationToken jct)
        {
            await RunAsync(
                flowActionId.ToString(),
                jct,
                async ct =>
                {
                    await runForFlowActionAsync(subscriptionId, flowActionId, ct);
                },
                true);
        }

        /// <summary>
        /// The service receives only the ids and not the cancellation token; a null
        /// excludingFlowActionId is forwarded as null.
        /// </summary>
        private async Task runForDocumentAsync(Guid subscriptionId, Guid documentId, Guid? excludingFlowActionId, CancellationToken ct)
        {
            await telrivikSessionCancellationService.CancelSessionsForDocumentAsync(subscriptionId, documentId, excludingFlowActionId);
        }

        /// <summary>
        /// Same forwarding for one flow action, which RunForFlowActionAsync keys by flowActionId.
        /// </summary>
        private async Task runForFlowActionAsync(Guid subscriptionId, Guid flowActionId, CancellationToken ct)
        {
            await telrivikSessionCancellationService.CancelSessionForFlowActionAsync(subscriptionId, flowActionId);
        }
    }
}
