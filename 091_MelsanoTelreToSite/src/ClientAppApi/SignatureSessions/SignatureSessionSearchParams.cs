/*
 * Search filter for signature sessions that adds an optional status to paginated, date-based
 * searching.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.ClientAppApi.SearchParams;

namespace Melsano.TelreTo.Site.ClientAppApi.SignatureSessions
{
	public class SignatureSessionSearchParams : PaginatedSearchByDateParams
	{
		/// <summary>
		/// Null leaves the status unset.
		/// </summary>
		public SignatureSessionStatus? Status { get; set; }
	}
}
