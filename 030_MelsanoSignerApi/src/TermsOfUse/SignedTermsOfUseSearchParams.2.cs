/*
 * Paginated search filters for signed terms of use by version and date range.
 */
using Melsano.Spa.Api;
using System;

namespace Melsano.Signer.Api.TermsOfUse
{
	public class SignedTermsOfUseSearchParams : PaginatedSearchParams
    {
		public int? VersionId { get; set; }

		public DateTimeOffset? StartDate { get; set; }

		public DateTimeOffset? EndDate { get; set; }

        /// <summary>
        /// True unless the caller sets it otherwise.
        /// </summary>
        public bool LatestOnly { get; set; } = true;
	}
}
