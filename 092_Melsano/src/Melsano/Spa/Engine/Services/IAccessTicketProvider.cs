using Microsoft.AspNetCore.Http;
using System;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Exposes methods to issue and validate access tickets.
	/// </summary>
	public interface IAccessTicketProvider
	{
		/// <summary>
		/// Issues a ticket for given path and default validity period.
		/// </summary>
		string Issue(string path);

		/// <summary>
		/// Issues a ticket for given path and validity period.
		/// </summary>
		string Issue(string path, TimeSpan validityPeriod);

		/// <summary>
		/// Issues a ticket for given path and query string, and default validity period.
		/// </summary>
		string Issue(string path, QueryString query);

		/// <summary>
		/// Issues a ticket for given path and query string, and validity period.
		/// Pass null for <paramref name="query"/> to not include a query string.
		/// </summary>
		string Issue(string path, QueryString? query, TimeSpan validityPeriod);

		/// <summary>
		/// Validates a ticket and returns the path and query string associated with it.
		/// Throws if the ticket is invalid or expired.
		/// </summary>
		(string Path, IQueryCollection Query) Validate(string ticket);
	}
}

namespace Melsano.Spa.Engine.Services
{
	public static class AccessTicketProviderExtensions
	{
		/// <summary>
		/// The path with its query (none by default) and an access ticket issued for both ("access_ticket" query value).
		/// </summary>
		public static string GetDownloadLink(this IAccessTicketProvider provider, string path, QueryString query = default)
		{
			var ticket = provider.Issue(path, query);
			return path + query.Add("access_ticket", ticket).ToUriComponent();
		}
	}
}
