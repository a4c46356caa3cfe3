using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;
public class FlowActionRepository
{

	private readonly AppDbContext dbContext;
	private readonly ExceptionBuilder exception;
	public FlowActionRepository(AppDbContext dbContext, ExceptionBuilder exception)
	{
		this.dbContext = dbContext;
		this.exception = exception;
	}

	#region "private methods"
	/// <summary>
	/// Throws the not-found API error instead of returning null, so callers can rely on a non-null
	/// result.
	/// </summary>
	private async Task<FlowAction> getRequiredAsync(IQueryable<FlowAction> query, Guid id)
		=> await query.FirstOrDefaultAsync(s => s.Id.Equals(id)) ?? throw exception.Api(ErrorCodes.FLOW_ACTION_NOT_FOUND, new { FlowActionId = id });

	/// <summary>
	/// Each include casts to a derived action type, so users load only for rows of that type; rows
	/// of other types get no user navigation loaded.
	/// </summary>
	private IQueryable<FlowAction> getBaseFlowActionWithUsersQuery()
		=> dbContext.FlowActions
			.Include(fa => ((Approver)fa).User)
			.Include(fa => ((Entities.Signer)fa).User)
			.Include(fa => ((SignRule)fa).SignRuleUsers)
				.ThenInclude(sru => sru.User)
			.Include(fa => ((ApproverRule)fa).ApproverRuleUsers)
				.ThenInclude(apr => apr.User);
	#endregion
	#region "public methods"

	/// <summary>
	/// Este metodo busca um flow action pelo ID.
	/// </summary>
	/// <param name="id"></param>
	/// <param name="includeDocumentAndSubscription"></param>
	/// <param name="includeMarks"></param>
	public async Task<FlowAction> SelectByIdAsync(Guid id, bool includeDocumentAndSubscription = false, bool includeMarks = false)
	{
		IQueryable<FlowAction> query = getBaseFlowActionWithUsersQuery();

		if (includeDocumentAndSubscription)
			query = query.Include(fa => fa.Document)
				.ThenInclude(d => d.Subscription);

		// Marks add a second collection include, so the query is split to avoid multiplying rows
		// across the joins.
		if (includeMarks)
			query = query.Include(fa => fa.DocumentMarks)
				.ThenInclude(dm => dm.SignRuleUser)
				.AsSplitQuery();

		var result = await getRequiredAsync(query, id);

		return result;
	}

	/// <summary>
	/// Este metodo busca uma lista de ações do fluxo de assinatura pelos seus Ids.
	/// </summary>
	/// <param name="ids"></param>
	public async Task<List<FlowAction>> SelectManyByIdsAsync(IEnumerable<Guid>? ids)
	{
		// A null or empty list returns an empty list without touching the database.
		if (ids is null || !ids.Any())
		{
			return [];
		}
		else if (ids.Count() == 1)
		{
			// A single id goes through SelectByIdAsync, which throws when the id is missing, while
			// the multi-id query silently skips unknown ids.
			return await SelectByIdAsync(ids.First()).ContinueWith(t => new List<FlowAction> { t.Result });
		}
		var result = await getBaseFlowActionWithUsersQuery()
		.Where(fa => ((IEnumerable<Guid>)ids).Contains(fa.Id))
		.ToListAsync();

		return result;
	}   

	/// <summary>
	/// Busca o document do flowaction, usado pelo TaskConditionService
	/// </summary>
	public async Task<FlowAction> SelectSimpleWithDocumentAsync(Guid id)
	{
		// Loads only the document, with no users or marks.
		IQueryable<FlowAction> query = dbContext.FlowActions.Include(fa => fa.Document);
		var result = await getRequiredAsync(query, id);

		return result;
	}
	/// <summary>
	/// Método que indica se a ação está na última posição para asssinatura, Signer ou SignRule, no documento.
	/// Ou seja, verifica se todas as outras ações "anteriores" do documento estão assinadas que foi validado naquele momento em que chegou na ação atual.
	/// Neste caso a ação não poderia está com status == Signed, pois já que é passível de assinatura não foi assinado parcialmente.
	/// </summary>
	public bool IsLastSignatureFlowAction(Document document, FlowAction flowAction)
	{
		// The action being evaluated is excluded, so its own status never counts; only Signer and
		// SignRule actions take part, so approver actions never block the last signature.
		var someIsNotSignedYet = document.FlowActions.Exists(a =>
			a.Id != flowAction.Id &&
			(a is Entities.Signer || a is SignRule) &&
			a.Status != ActionStatus.Signed);

		// A single signer is last only when every other signing action is already Signed.
		if (flowAction is Entities.Signer) // é uma assinatura
			return !someIsNotSignedYet;

		if (flowAction is SignRule) // é um conjunto de assinatura
		{
			var sr = (SignRule)flowAction;
			var alreadySigned = sr.SignRuleUsers.Count(sru => sru.SignatureDate != null);
			// The +1 counts the signature about to be made. With 2 of 3 required already dated, 2
			// + 1 >= 3 holds; with 1 of 3 it does not.
			return alreadySigned + 1 >= sr.NumberRequiredSignatures && !someIsNotSignedYet;
		}
		else
			return false;
	}


	/// <summary>
	/// Busca um flow action no objeto document
	/// </summary>
	public FlowAction GetDocumentFlowActionById(Document document, Guid id)
		=> document.FlowActions.FirstOrDefault(fa => fa.Id == id) ?? throw exception.Api(ErrorCodes.FLOW_ACTION_NOT_FOUND, new { FlowActionId = id });

	
	/// <summary>
	/// Esse método busca as ações do fluxo de um determinado documento, com os usuários das assinaturas.
	/// </summary>
	/// <param name="documentId"></param>
	public Task<List<FlowAction>> SelectSignersByDocumentAsync(Guid documentId)
		=> dbContext.FlowActions
			.Where(fa => fa.DocumentId == documentId)
			.Include(fa => ((Entities.Signer)fa).User)
			.Include(fa => ((SignRule)fa).SignRuleUsers)
				.ThenInclude(sru => sru.User)
			.ToListAsync();

	#endregion
}
