/*
 * Builds and loads folder access records. Create returns a new FolderAccess without adding it to
 * the context, so the caller must persist it. The new record has no folder roles and keeps only
 * the subscription-level roles of the access model.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class FolderAccessRepository
{
	private readonly AppDbContext dbContext;
	private readonly ExceptionBuilder exception;

	public FolderAccessRepository(
		AppDbContext dbContext,
		ExceptionBuilder exception)
	{
		this.dbContext = dbContext;
		this.exception = exception;
	}

	public FolderAccess Create(Guid folderId, SubscriptionAccessModel sa)
	{
		var fa = new FolderAccess
		{
			AgentId = sa.AgentId,
			FolderId = folderId,
			FolderRoles = [],
			SubscriptionRoles = GetSubscriptionRoles(sa),
			CreationDate = DateTimeOffset.Now,
			UpdateDate = DateTimeOffset.Now
		};

		return fa;
	}

	public IEnumerable<Roles> GetSubscriptionRoles(SubscriptionAccessModel sa)
	{
		// Keeps only the agent, admin and owner subscription roles and drops all others. The
		// result is lazily evaluated over sa.Roles.
		return sa.Roles.Where(r => r == Roles.SubscriptionAgent || r == Roles.SubscriptionAdmin || r == Roles.SubscriptionOwner);
	}

	public async Task<FolderAccess> SelectByIdAsync(Guid id)
	{
		var dbo = await dbContext.FolderAccesses.FirstOrDefaultAsync(fa => fa.Id == id);
		// A missing record raises the generic NotFound error, with the id reported under the key
		// ActionId.
		return dbo ?? throw exception.Api(ErrorCodes.NotFound, new { ActionId = id });
	}
}
