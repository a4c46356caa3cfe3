using Melsano.Spa.Api;
using System;

namespace Melsano.Signer.Api.TermsOfUse
{
    /// <summary>
    /// LatestOnly is initialized to true, so a request that omits it gets only each user's latest
    /// signature. All other filters are nullable and apply only when set.
    /// </summary>
    public class SignedTermsOfUseSearchParams : PaginatedSearchParams
    {
        /// <summary>
        /// If true, returns only the latest signature for each user. Default is true, if false returns all signatures.
        /// </summary>
        public bool LatestOnly { get; set; } = true;

        /// <summary>
        /// Specifies the version id of the document to filter the results.
        /// </summary>
        public int? VersionId { get; set; }
        /// <summary>
        /// Specifies the start date for filtering the results.
        /// </summary>
        public DateTimeOffset? StartDate { get; set; }

        /// <summary>
        /// Specifies the end date for filtering the results.
        /// </summary>
        public DateTimeOffset? EndDate { get; set; }
    }
}
