/*
 * Query and projection helpers for the signed terms of use report: FilterByVersion narrows the
 * query to one terms version when one is given, and ToReportRow maps a record to its display row.
 */
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Reports.Models;
using Microsoft.Extensions.Localization;
using System.Linq;

namespace Melsano.Signer.Site.Services.Reports
{
    public static class SignedTermsOfUseReportQueries
    {
        /// <summary>
        /// A null versionId returns the query untouched, so every version is reported.
        /// </summary>
        public static IQueryable<SignedTermsOfUse> FilterByVersion(this IQueryable<SignedTermsOfUse> query, int? versionId) => !versionId.HasValue ? query : query.Where(st => st.TermsOfUseVersionId == versionId.Value);

        /// <summary>
        /// A record without a user gets null name and email; the date is requested in the
        /// dd/MM/yyyy HH:mm:ss pattern.
        /// </summary>
        public static SignedTermsOfUseRowModel ToReportRow(this SignedTermsOfUse signedTerms, IIdentifierHandler identifierHandler, IStringLocalizer<ReportService> localizer) => new()
        {
            Name = signedTerms.User?.Name,
            Email = signedTerms.User?.EmailAddress,
            SignatureDate = identifierHandler.FormatDate(signedTerms.CreationDate, "dd/MM/yyyy HH:mm:ss"),
            Version = signedTerms.TermsOfUseVersionId.ToString(),
            SignatureType = localizer[signedTerms.IsElectronic ? "Electronic" : "Digital"]
        };
    }
}
