/*
 * Reads signer Telrivik session rows and moves pending sessions to a final status. Every read goes
 * through query(): it does not track entities, ignores global query filters and loads User
 * eagerly. The "active" selects also scope rows by subscription through the flow action's
 * document. Add only tracks a new row until the context is saved. The TryMark methods instead send
 * one UPDATE straight to the database, bypassing the change tracker, and they match only pending
 * rows. Because of that, only one of several competing calls for a session reports success.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Telrivik;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public partial class SignerTelrivikSessionRepository
{
    private readonly AppDbContext dbContext;

    public SignerTelrivikSessionRepository(AppDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    /// <summary>
    /// Entities returned here are not tracked, so edits made to them are not saved. Rows hidden by
    /// global query filters are still returned.
    /// </summary>
    private IQueryable<SignerTelrivikSession> query()
    {
        return dbContext.SignerTelrivikSessions
            .AsNoTracking()
            .IgnoreQueryFilters()
            .Include(i => i.User)
            .AsQueryable();
    }

    /// <summary>
    /// Returns null when no session has this id.
    /// </summary>
    public async Task<SignerTelrivikSession> GetAsync(Guid id)
    {
        return await query().FirstOrDefaultAsync(i => i.Id == id);
    }

    public async Task<SignerTelrivikSession> GetByCodeAsync(string code)
    {
        return await query().FirstOrDefaultAsync(i => i.Code == code);
    }

    /// <summary>
    /// Only Failed is excluded, so a completed or cancelled session can still be returned. When
    /// several match, the newest by creation date wins, and null means none matched.
    /// </summary>
    public async Task<SignerTelrivikSession> SelectNotFailedByFlowActionIdAsync(Guid flowActionId, Guid userId)
    {
        return await query()
            .Where(i => i.FlowActionId == flowActionId)
            .Where(i => i.UserId == userId)
            .Where(i => i.StatusCode != EnumEncoding.GetCode(TelrivikSessionStatus.Failed))
            .OrderByDescending(i => i.CreationDateUtc)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// A null excludingFlowActionId excludes nothing. A session counts as active only when its
    /// status is not Completed, its flow action is Approved and none of its completion, failure or
    /// cancellation dates is set. The newest comes first.
    /// </summary>
    public async Task<List<SignerTelrivikSession>> SelectActiveByDocumentIdAsync(
        Guid subscriptionId,
        Guid documentId,
        Guid? excludingFlowActionId = null)
    {
        return await query()
            .Where(s => s.FlowAction.Document.SubscriptionId == subscriptionId)
            .Where(s => s.FlowAction.DocumentId == documentId)
            .Where(s => excludingFlowActionId == null || s.FlowActionId != excludingFlowActionId.Value)
            .Where(i => i.StatusCode != EnumEncoding.GetCode(TelrivikSessionStatus.Completed))
            .Where(i => i.FlowAction.StatusCode == EnumEncoding.GetCode(ActionStatus.Approved))
            .Where(i => i.CompletionDateUtcValue == null)
            .Where(i => i.FailureDateUtc == null)
            .Where(i => i.CancellationDateUtc == null)
            .OrderByDescending(i => i.CreationDateUtc)
            .ToListAsync();
    }

    /// <summary>
    /// Applies the same activity filters as SelectActiveByDocumentIdAsync, limited to one flow
    /// action.
    /// </summary>
    public async Task<List<SignerTelrivikSession>> SelectActiveByFlowActionIdAsync(Guid subscriptionId, Guid flowActionId)
    {
        return await query()
            .Where(s => s.FlowAction.Document.SubscriptionId == subscriptionId)
            .Where(s => s.FlowActionId == flowActionId)
            .Where(i => i.StatusCode != EnumEncoding.GetCode(TelrivikSessionStatus.Completed))
            .Where(i => i.FlowAction.StatusCode == EnumEncoding.GetCode(ActionStatus.Approved))
            .Where(i => i.CompletionDateUtcValue == null)
            .Where(i => i.FailureDateUtc == null)
            .Where(i => i.CancellationDateUtc == null)
            .OrderByDescending(i => i.CreationDateUtc)
            .ToListAsync();
    }

    /// <summary>
    /// The session while it is still active (pending): a session already completed, failed or
    /// cancelled is not matched, so it is never marked twice.
    /// </summary>
    private IQueryable<SignerTelrivikSession> activeSessionById(Guid id)
    {
        // The pending code is computed before the lambda, so the query compares against a plain
        // value.
        var pending = EnumEncoding.GetCode(TelrivikSessionStatus.Pending);
        return dbContext.SignerTelrivikSessions.Where(s => s.Id == id && s.StatusCode == pending);
    }

    public void Add(SignerTelrivikSession session)
    {
        dbContext.SignerTelrivikSessions.Add(session);
    }

    /// <summary>
    /// Returns false when the id does not exist or the session is no longer pending. For example,
    /// if two calls target the same pending session, the first sets Completed and returns true, and
    /// the second matches no row and returns false. Entities already loaded keep their old values.
    /// </summary>
    public async Task<bool> TryMarkCompletedAsync(Guid id, DateTime completionDateUtc)
    {
        var affected = await activeSessionById(id).ExecuteUpdateAsync(s => s
            .SetProperty(x => x.StatusCode, EnumEncoding.GetCode(TelrivikSessionStatus.Completed))
            .SetProperty(x => x.CompletionDateUtcValue, completionDateUtc));
        return affected > 0;
    }

    /// <summary>
    /// Follows the same pending-only guard as TryMarkCompletedAsync, setting Failed and the failure
    /// date.
    /// </summary>
    public async Task<bool> TryMarkFailedAsync(Guid id, DateTime failureDateUtc)
    {
        var affected = await activeSessionById(id).ExecuteUpdateAsync(s => s
            .SetProperty(x => x.StatusCode, EnumEncoding.GetCode(TelrivikSessionStatus.Failed))
            .SetProperty(x => x.FailureDateUtc, failureDateUtc));
        return affected > 0;
    }

    /// <summary>
    /// Follows the same pending-only guard, setting Cancelled and the cancellation date. It returns
    /// false once any final status has been set.
    /// </summary>
    public async Task<bool> TryMarkCancelledAsync(Guid id, DateTime cancellationDateUtc)
    {
        var affected = await activeSessionById(id).ExecuteUpdateAsync(s => s
            .SetProperty(x => x.StatusCode, EnumEncoding.GetCode(TelrivikSessionStatus.Cancelled))
            .SetProperty(x => x.CancellationDateUtc, cancellationDateUtc));
        return affected > 0;
    }
}
