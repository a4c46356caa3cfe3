using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class FolderAccessRepository
{
	private readonly AppDbContext dbContext;
	private readonly ExceptionBuilder exception;

	public FolderAccessRepository(AppDbContext dbContext, ExceptionBuilder exception)
	{
		this.dbContext = dbContext;
		this.exception = exception;
	}

	/// <summary>
	/// Cria uma nova folder access (instancia e add roles do subscription)
	/// </summary>
	/// <param name="folderId"></param>
	/// <param name="sa"></param>
	public FolderAccess Create(Guid folderId, SubscriptionAccessModel sa)
	{
		// Only the account-level roles from GetSubscriptionRoles are copied; folder roles start
		// empty. Creation and update dates are read from the clock separately, so they can differ
		// slightly. The record is built but not added to the context.
		var fa = new FolderAccess
		{
			AgentId = sa.AgentId,
			FolderId = folderId,
			FolderRoles = [], //apenas roles de pasta
			SubscriptionRoles = GetSubscriptionRoles(sa),
			CreationDate = DateTimeOffset.Now,
			UpdateDate = DateTimeOffset.Now
		};

		return fa;
	}

	/// <summary>
	/// Pega as Roles de Subscription do usuario
	/// </summary>
	/// <param name="sa"></param>
	public IEnumerable<Roles> GetSubscriptionRoles(SubscriptionAccessModel sa)
		=> sa.Roles.Where(r => r == Roles.SubscriptionAdmin || r == Roles.Administrator || r == Roles.AddFolders);// Apenas roles de subscription

	/// <summary>
	/// Busca o FolderAccess pelo Id
	/// </summary>
	/// <param name="id"></param>
	public async Task<FolderAccess> SelectByIdAsync(Guid id)
		=> await dbContext.FolderAccesses.FirstOrDefaultAsync(fa => fa.Id == id) ?? throw exception.Api(ErrorCodes.FOLDER_ACCESS_NOT_FOUND, new { FolderAccessId = id });
}
