/*
 * Reads and updates signer Telrivik session records. Every read goes through one shared query that
 * is untracked, skips global query filters and includes the user. Reads either look up a single
 * session or list sessions still in Created or Finished status, scoped by subscription and by
 * document or signer. Add only stages a session for SaveChanges. The TryMark methods run an
 * immediate set-based update that moves a Created or Finished session to Completed, Failed or
 * Cancelled. They stamp the matching date and report whether exactly one row changed.
 */
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Api;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class SignerTelrivikSessionRepository
{
    private readonly AppDbContext dbContext;

    public SignerTelrivikSessionRepository(AppDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    /// <summary>
    /// Results are untracked, so edits to them are not saved by SaveChanges. Global filters are
    /// skipped, which is why the list queries check the subscription explicitly.
    /// </summary>
    IQueryable<SignerTelrivikSession> query() => dbContext.SignerTelrivikSessions
                                                      .AsNoTracking()
                                                      .IgnoreQueryFilters()
                                                      .Include(i => i.User);

    /// <summary>
    /// Returns null when no session has the id.
    /// </summary>
    public async Task<SignerTelrivikSession> GetAsync(Guid id)
    {
        var entity = await query().FirstOrDefaultAsync(i => i.Id == id);
        return entity;
    }

    /// <summary>
    /// Returns null when no session has the code; if several share it, whichever the database
    /// returns first is used.
    /// </summary>
    public async Task<SignerTelrivikSession> GetByCodeAsync(string code)
    {
        var entity = await query().FirstOrDefaultAsync(i => i.Code == code);
        return entity;
    }

    /// <summary>
    /// Only Created and Finished count as not failed; Completed, Failed and Cancelled sessions are
    /// ignored. Returns null when none match.
    /// </summary>
    public async Task<SignerTelrivikSession> SelectNotFailedByFlowActionIdAsync(Guid flowActionId, Guid userId)
    {
        var entity = await query().FirstOrDefaultAsync(i => i.SignerId == flowActionId &&
                                                            i.UserId == userId &&
                                                            (i.Status == SignerTelrivikSessionStatus.Created ||
                                                             i.Status == SignerTelrivikSessionStatus.Finished));
        return entity;
    }

    /// <summary>
    /// A session counts as active when its status is Created or Finished and its document's
    /// workflow is Created, Waiting or Running. A null excludingFlowActionId excludes nothing;
    /// otherwise that signer's sessions are left out.
    /// </summary>
    public async Task<List<SignerTelrivikSession>> SelectActiveByDocumentIdAsync(
        Guid subscriptionId, Guid documentId, Guid? excludingFlowActionId = null)
    {
        var workflowStatuses = new[] { DocumentStatus.Created, DocumentStatus.Waiting, DocumentStatus.Running };

        // Signer and Document are included so callers can read them from the untracked results;
        // the subscription is matched through the signer's group.
        var entities = await query().Include(i => i.Signer)
                                        .Include(i => i.Signer!.Document)
                                    .Where(i => i.Signer!.SignerGroup!.SubscriptionId == subscriptionId &&
                                                i.Signer!.Document!.Id == documentId
                                                    && (excludingFlowActionId == null
                                                        || excludingFlowActionId != i.SignerId))
                                    .Where(
                                        i => i.Status == SignerTelrivikSessionStatus.Created ||
                                             i.Status == SignerTelrivikSessionStatus.Finished)
                                    .Where(
                                        i => workflowStatuses.Contains(i.Signer!.Document!.WorkflowStatus))
                                    .ToListAsync();
        return entities;
    }

    /// <summary>
    /// Same scoping as the document query but for one signer, and without the document workflow
    /// status check.
    /// </summary>
    public async Task<List<SignerTelrivikSession>> SelectActiveByFlowActionIdAsync(
        Guid subscriptionId, Guid flowActionId)
    {
        var entities = await query().Include(i => i.Signer)
                                        .Include(i => i.Signer!.Document)
                                    .Where(i => i.Signer!.SignerGroup!.SubscriptionId == subscriptionId &&
                                                i.SignerId == flowActionId)
                                    .Where(
                                        i => i.Status == SignerTelrivikSessionStatus.Created ||
                                             i.Status == SignerTelrivikSessionStatus.Finished)
                                    .ToListAsync();
        return entities;
    }

    /// <summary>
    /// Only stages the insert; nothing reaches the database until the context is saved.
    /// </summary>
    public void Add(SignerTelrivikSession session)
    {
        dbContext.SignerTelrivikSessions.Add(session);
    }

    /// <summary>
    /// ExecuteUpdateAsync runs at once and bypasses the change tracker. The status condition makes
    /// the change conditional, so a repeat call on an already completed, failed or cancelled
    /// session updates nothing and returns false.
    /// </summary>
    public async Task<bool> TryMarkCompletedAsync(Guid id, DateTime completionDateUtc)
    {
        var updatedRows = await dbContext.SignerTelrivikSessions
                                         .IgnoreQueryFilters()
                                         .Where(i => i.Id == id)
                                         .Where(i => i.Status == SignerTelrivikSessionStatus.Created ||
                                                     i.Status == SignerTelrivikSessionStatus.Finished)
                                         .ExecuteUpdateAsync(
                                             u => u.SetProperty(
                                                       i => i.CompletionDate,
                                                       (DateTime?)completionDateUtc)
                                                   .SetProperty(
                                                       i => i.Status,
                                                       SignerTelrivikSessionStatus.Completed));
        // False means the id was not found or the session had already left Created and Finished.
        return updatedRows == 1;
    }

    /// <summary>
    /// Same conditional transition as completion, but it sets FailureDate and status Failed.
    /// </summary>
    public async Task<bool> TryMarkFailedAsync(Guid id, DateTime failureDateUtc)
    {
        var updatedRows = await dbContext.SignerTelrivikSessions
                                         .IgnoreQueryFilters()
                                         .Where(i => i.Id == id)
                                         .Where(i => i.Status == SignerTelrivikSessionStatus.Created ||
                                                     i.Status == SignerTelrivikSessionStatus.Finished)
                                         .ExecuteUpdateAsync(
                                             u => u.SetProperty(
                                                       i => i.FailureDate,
                                                       (DateTime?)failureDateUtc)
                                                   .SetProperty(
                                                       i => i.Status,
                                                       SignerTelrivikSessionStatus.Failed));
        return updatedRows == 1;
    }

    /// <summary>
    /// Same conditional transition, setting CancellationDate and status Cancelled; any tracked
    /// copies of the session in the context keep their old values.
    /// </summary>
    public async Task<bool> TryMarkCancelledAsync(Guid id, DateTime cancellationDateUtc)
    {
        var updatedRows = await dbContext.SignerTelrivikSessions
                                         .IgnoreQueryFilters()
                                         .Where(i => i.Id == id)
                                         .Where(i => i.Status == SignerTelrivikSessionStatus.Created ||
                                                     i.Status == SignerTelrivikSessionStatus.Finished)
                                         .ExecuteUpdateAsync(
                                             u => u.SetProperty(
                                                       i => i.CancellationDate,
                                                       (DateTime?)cancellationDateUtc)
                                                   .SetProperty(
                                                       i => i.Status,
                                                       SignerTelrivikSessionStatus.Cancelled));
        return updatedRows == 1;
    }
}
