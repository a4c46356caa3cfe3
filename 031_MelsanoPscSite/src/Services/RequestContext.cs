/*
 * Exposes the agent attached to the current HTTP request, read afresh through the accessor on each
 * access, and narrows it to a user for operations that require one.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Http;

namespace Melsano.Psc.Site.Services;

/// <summary>
/// Per-request access to the calling agent (registered scoped in ServicesStartup).
/// </summary>
public class RequestContext
{
	private readonly IHttpContextAccessor httpContextAccessor;

	public RequestContext(IHttpContextAccessor httpContextAccessor)
	{
		this.httpContextAccessor = httpContextAccessor;
	}

	public Agent? Agent => httpContextAccessor.HttpContext?.GetAgent<Agent>();

	public User GetUserAgent()
	{
		// A missing agent and a non-user agent both fail here with the same API error.
		if (Agent is not User user)
		{
			throw new ApiException(ErrorCodes.AgentIsNotUser, "This operation can only be performed by users");
		}
		return user;
	}
}
