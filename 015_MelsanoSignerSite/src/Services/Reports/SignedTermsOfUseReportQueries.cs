/*
 * Extension methods for the signed terms-of-use report. FilterByVersion narrows a query, and
 * ToReportRow maps one record to its row model using the caller's identifier handler, localizer
 * and social-name formatter.
 */
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Reports.Models;
using Microsoft.Extensions.Localization;
using System.Linq;

namespace Melsano.Signer.Site.Services.Reports
{
    // reuse query across different methods in a clean way
    public static class SignedTermsOfUseReportQueries
    {
        /// <summary>
        /// A null version leaves the query as it is, so all versions are included; otherwise one
        /// Where clause is added and the query stays deferred.
        /// </summary>
        public static IQueryable<SignedTermsOfUse> FilterByVersion( this IQueryable<SignedTermsOfUse> query, int? versionId)
        {
            if (versionId is null)
                return query;

            return query.Where( st => st.TermsOfUseVersionId == versionId.Value);
        }

        /// <summary>
        /// A missing user leaves Name and Email null. The date is formatted with an explicit
        /// day/month/year 24-hour pattern, and Version holds the version id, not a label.
        /// </summary>
        public static SignedTermsOfUseRowModel ToReportRow( this SignedTermsOfUse signedTerms, IIdentifierHandler identifierHandler, IStringLocalizer<ReportService> localizer, SocialNameFormatter socialNameFormatter)
        {
            return new SignedTermsOfUseRowModel()
            {
                Name = signedTerms.User?.Name,
                SocialName = socialNameFormatter.GetSocialName(signedTerms.User),
                Email = signedTerms.User?.EmailAddress,
                SignatureDate = identifierHandler.FormatDate( signedTerms.CreationDate,"dd/MM/yyyy HH:mm:ss"),
                Version = signedTerms.TermsOfUseVersionId.ToString(),
                SignatureType = localizer[signedTerms.IsElectronic ? "Electronic" : "Digital"]
            };
         
        }
    }
}
