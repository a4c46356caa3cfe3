/*
 * Loads flow actions through Entity Framework Core and answers questions about the flow actions
 * already loaded on a document. Both select methods start from the shared base query, which
 * eager-loads the users of each flow action subtype, and can also add the document and its
 * subscription. A lookup by a single id throws a FlowActionNotFound API error when nothing
 * matches. IsLastSignatureFlowAction and GetDocumentFlowActionById read only document.FlowActions
 * in memory, so the caller must load that collection first.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class FlowActionRepository
{
	private readonly AppDbContext dbContext;
	private readonly ExceptionBuilder exception;


	public FlowActionRepository(
		AppDbContext dbContext,
		ExceptionBuilder exception)
	{
		this.dbContext = dbContext;
		this.exception = exception;
	}


	/// <summary>
	/// Applies the id filter last, so any includes or split-query setting already on the query
	/// carry through to the fetch.
	/// </summary>
	private async Task<FlowAction> getRequiredAsync(IQueryable<FlowAction> query, Guid id)
	{
		var dbo = await query.FirstOrDefaultAsync(s => s.Id == id);
		return dbo ?? throw exception.Api(ErrorCodes.FlowActionNotFound, new { ActionId = id });
	}

	private IQueryable<FlowAction> getBaseFlowActionWithUsersQuery()
	{
		return dbContext.FlowActions
			.Include(fa => (fa as Approver)!.User)
			.Include(fa => (fa as Entities.Signer)!.User)
			.Include(fa => (fa as SignRule)!.SignRuleUsers)
			.ThenInclude(sru => sru.User)
			.Include(fa => (fa as ApproverRule)!.ApproverRuleUsers)
			.ThenInclude(apr => apr.User);
		// This query only includes the navigation properties that are valid for each type. 
		// For example, SignRuleUsers are only included when the FlowAction is a SignRule,
		// eliminating the need for elaborate casts or null value checks.
	}

    /// <summary>
    /// The marks include is only reachable here, because SelectManyByIdsAsync never passes
    /// includeMarks.
    /// </summary>
    public async Task<FlowAction> SelectByIdAsync(Guid id, bool includeDocumentAndSubscription = false, bool includeMarks = false)
	{
		var initialQuery = getBaseFlowActionWithUsersQuery();
		if (includeDocumentAndSubscription)
		{
			initialQuery = initialQuery.Include(fa => fa.Document).ThenInclude(d => d.Subscription);
		}

		if (includeMarks)
		{
			// When multiple Include(on different navigation properties), Entity Framework generates a Cartesian explosion
			// AsSplitQuery loads each included collection in a separate SQL query to avoid it.
			initialQuery = initialQuery.Include(fa => fa.DocumentMarks).ThenInclude(dm => dm.SignRuleUser).AsSplitQuery();
		}

		return await getRequiredAsync(initialQuery, id);
	}

	public async Task<List<FlowAction>> SelectManyByIdsAsync(IEnumerable<Guid> ids, bool includeDocumentAndSubscription = false)
	{
		if (ids == null || !ids.Any())
		{
			return new List<FlowAction>();
		}

		// A single id is passed to SelectByIdAsync, so a missing id throws instead of returning an
		// empty list. With several ids, ids that match nothing are simply left out of the result.
		if (ids.Count() == 1)
		{
			return await SelectByIdAsync(ids.First(), includeDocumentAndSubscription).ContinueWith((t) => new List<FlowAction> { t.Result });
		}
		var initialQuery = getBaseFlowActionWithUsersQuery();
		if (includeDocumentAndSubscription)
		{
			initialQuery = initialQuery.Include(fa => fa.Document).ThenInclude(d => d.Subscription);
		}
		return await initialQuery.Where(fa => ids.Contains(fa.Id)).ToListAsync();
	}


	public bool IsLastSignatureFlowAction(Document document, FlowAction flowAction)
	{
		// Checks whether any other signer or sign rule on the document is still neither Completed
		// nor Signed.
		var next = document.FlowActions.Exists(a =>
			a.Id != flowAction.Id &&
			(a is Entities.Signer || a is SignRule) &&
			a.Status != ActionStatus.Completed &&
			a.Status != ActionStatus.Signed);

		if (flowAction is Entities.Signer)
		{
			return !next;
		}
		else if (flowAction is SignRule signRule)
		{
			var signed = signRule.SignRuleUsers.Count(sru => sru.SignatureDate != null);
			// The +1 counts the signature being made now. For example, with 3 required signatures
			// and 2 users already signed, 2 + 1 >= 3 is true, so the rule completes if no other
			// signing action is pending.
			return signed + 1 >= signRule.NumberRequiredSignatures && !next;
		}

		// Approvers and any other non-signing flow action types are never treated as the last
		// signature.
		return false;
	}

	public FlowAction GetDocumentFlowActionById(Document document, Guid id)
	{
		return document.FlowActions.FirstOrDefault(fa => fa.Id == id)
			?? throw exception.Api(ErrorCodes.FlowActionNotFound, new { ActionId = id });
	}

	public Task<List<FlowAction>> SelectSignersByDocumentAsync(Guid documentId)
	{
		return dbContext.FlowActions.Where(fa => fa.DocumentId == documentId)
			.Include(fa => (fa as Entities.Signer)!.User)
			.Include(fa => (fa as SignRule)!.SignRuleUsers)
			.ThenInclude(sru => sru.User)
			.ToListAsync();
	}

	public Task<List<Guid>> SelectIdsByDocumentAndSignatureInitialsModeAsync(Guid documentId, SignatureInitialsModes mode)
	{
		// The mode is stored as an encoded code, so the filter compares against EnumEncoding's
		// code for the mode.
		var modeCode = EnumEncoding.GetCode(mode);
		return dbContext.FlowActions.Where(fa =>
				fa.DocumentId == documentId &&
				fa.SignatureInitialsModeCode == modeCode)
			.Select(fa => fa.Id)
			.ToListAsync();
	}
}
