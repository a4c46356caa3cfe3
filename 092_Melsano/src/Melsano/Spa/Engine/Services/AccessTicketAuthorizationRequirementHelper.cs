/*
 * Decides whether a request may proceed on the strength of its access_ticket query value. The
 * provider decodes the ticket into an authorized path and query. The request must then have
 * exactly that path and carry every authorized query pair. Extra request parameters, including
 * access_ticket itself, are allowed.
 */
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Melsano.Spa.Engine.Services;

internal static class AccessTicketAuthorizationRequirementHelper
{
	public static bool ValidateRequest(IAccessTicketProvider accessTicketProvider, HttpRequest request, ILogger logger)
	{
		var receivedTicketString = request.Query["access_ticket"].FirstOrDefault();

		if (receivedTicketString == null)
		{
			logger.LogTrace("No access ticket provided");
			return false;
		}

		// A null path means the ticket could not be decoded or has expired.
		var (authorizedPath, authorizedQuery) = accessTicketProvider.Validate(receivedTicketString);

		if (authorizedPath == null)
		{
			logger.LogTrace($"Invalid or expired access ticket: {receivedTicketString}");
			return false;
		}

		var accessedPath = request.Path.Value;
		var accessedQuery = request.Query;

		// For example, a ticket for /files/a?id=5 accepts /files/a?id=5&x=1 but rejects
		// /files/a?id=6 and /files/b?id=5.
		if (authorizedPath != accessedPath
			|| authorizedQuery.Any(p => !accessedQuery.ContainsKey(p.Key) || accessedQuery[p.Key] != p.Value))
		{
			var authorizedQueryString = authorizedQuery.Any() ? "?" + string.Join("&", authorizedQuery.Select(q => $"{q.Key}={q.Value}")) : string.Empty;
			logger.LogTrace($"Access ticket request path mismatch -- authorized: {authorizedPath}{authorizedQueryString}, accessed: {accessedPath}{request.QueryString}");
			return false;
		}

		logger.LogTrace($"Valid access ticket given for path {accessedPath}");
		return true;
	}
}
