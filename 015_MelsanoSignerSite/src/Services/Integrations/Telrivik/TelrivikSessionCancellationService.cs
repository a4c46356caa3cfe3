/*
 * Cancels the Active TelriVik sessions of a whole document or of a single flow action, both in
 * TelriVik and locally. Both public entry points do nothing when TelriVik is disabled. Otherwise
 * they select sessions through the repository and hand them to one loop. That loop tries every
 * session, logs and collects failures, and throws them together at the end.
 */
using Melsano.Signer.Integrations.Telrivik.Abstractions;
using Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.Integrations.Telrivik;

// Cancels still-Active TelriVik sessions belonging to a document so its
// in-progress mobile signatures don't keep running after it's invalidated
// or concluded by another surface.
public class TelrivikSessionCancellationService
{
    private readonly ITelrivikClient telrivikClient;
    private readonly SignerTelrivikSessionRepository signerTelrivikSessionRepository;
    private readonly TelrivikConfig telrivikConfig;
    private readonly ILogger<TelrivikSessionCancellationService> logger;

    public TelrivikSessionCancellationService(
        ITelrivikClient telrivikClient,
        SignerTelrivikSessionRepository signerTelrivikSessionRepository,
        IOptions<TelrivikConfig> telrivikConfig,
        ILogger<TelrivikSessionCancellationService> logger)
    {
        this.telrivikClient = telrivikClient;
        this.signerTelrivikSessionRepository = signerTelrivikSessionRepository;
        this.telrivikConfig = telrivikConfig.Value;
        this.logger = logger;
    }

    // Cancels every still-Active session for the document, optionally
    // sparing one flow action's session.
    public async Task CancelSessionsForDocumentAsync(Guid subscriptionId, Guid documentId, Guid? excludingFlowActionId = null)
    {
        // With TelriVik disabled, the repository isn't queried at all.
        if (!telrivikConfig.Enabled) return;

        // excludingFlowActionId, when given, keeps that flow action's session out of the
        // selection.
        var sessions = await signerTelrivikSessionRepository.SelectActiveByDocumentIdAsync(
            subscriptionId, documentId, excludingFlowActionId);

        await cancelSessionsAsync(sessions);
    }

    public async Task CancelSessionForFlowActionAsync(Guid subscriptionId, Guid flowActionId)
    {
        if (!telrivikConfig.Enabled) return;

        var sessions = await signerTelrivikSessionRepository.SelectActiveByFlowActionIdAsync(subscriptionId, flowActionId);

        await cancelSessionsAsync(sessions);
    }

    private async Task cancelSessionsAsync(List<Entities.SignerTelrivikSession> sessions)
    {
        // Failures are collected so that one session's error doesn't stop the remaining sessions
        // from being cancelled.
        var failures = new List<Exception>();

        foreach (var session in sessions)
        {
            try
            {
                // A session TelriVik no longer returns is still marked Cancelled locally.
                var data = await telrivikClient.GetSessionDataAsync(session.Code);
                if (data is not null)
                {
                    // The remote session is flagged before the local row, so a throw from TelriVik
                    // skips the local update and leaves that session Active.
                    data.IsCancelled = true;
                    await telrivikClient.UpdateSessionAsync(data);
                }

                // Only a row that is still Active changes; one that finished in the meantime is
                // logged and left as it is.
                var cancelled = await signerTelrivikSessionRepository.TryMarkCancelledAsync(session.Id, DateTime.UtcNow);
                if (!cancelled)
                {
                    logger.LogWarning("TelriVik session {Code} for flow action {FlowActionId} was no longer Active by the time cancellation ran; left untouched",
                        session.Code, session.FlowActionId);
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to cancel TelriVik session {Code} for flow action {FlowActionId}", session.Code, session.FlowActionId);
                failures.Add(e);
            }
        }

        if (failures.Count > 0)
        {
            // Thrown only after every session was tried. With 2 failures out of 5 the message
            // reads "Failed to cancel 2 of 5 TelriVik session(s)".
            throw new AggregateException($"Failed to cancel {failures.Count} of {sessions.Count} TelriVik session(s)", failures);
        }
    }
}
