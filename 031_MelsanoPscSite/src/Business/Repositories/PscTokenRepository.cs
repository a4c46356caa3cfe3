/*
 * Looks up OpenIddict token entities through the token manager, either by token id or by the
 * authorization they belong to.
 */
using System;
using System.Threading.Tasks;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using OpenIddict.Core;
using System.Collections.Generic;
using Melsano.Psc.Api;

namespace Melsano.Psc.Site.Business.Repositories;

public class PscTokenRepository
{
	private readonly AppDbContext dbContext;
	private readonly ExceptionBuilder exception;
	private readonly OpenIddictTokenManager<PscToken> tokenManager;

	public PscTokenRepository(AppDbContext dbContext, ExceptionBuilder exception, OpenIddictTokenManager<PscToken> tokenManager) {
		this.dbContext = dbContext;
		this.exception = exception;
		this.tokenManager = tokenManager;
	}

    public async Task<PscToken?> SelectByIdAsync(string id) {
    	return await tokenManager.FindByIdAsync(id);
    }

    /// <summary>
    /// Throws PscTokenNotFound carrying the id instead of returning null.
    /// </summary>
    public async Task<PscToken> SelectByIdRequiredAsync(string id) {
    	var token = await SelectByIdAsync(id);

    	if (token == null) {
			throw exception.Api(ErrorCodes.PscTokenNotFound, new { id });
    	}

    	return token;
    }

    /// <summary>
    /// Converts the Guid with its default hyphenated format and delegates to the string overload,
    /// so callers holding either form reach the same manager query.
    /// </summary>
    public IAsyncEnumerable<PscToken> SelectByAuthorizationIdAsync(Guid authorizationId) {
    	return SelectByAuthorizationIdAsync(authorizationId.ToString());
    }

    public IAsyncEnumerable<PscToken> SelectByAuthorizationIdAsync(string authorizationId) {
    	return tokenManager.FindByAuthorizationIdAsync(authorizationId);
    }

}
