/*
 * One row per signed terms of use, built by SignedTermsOfUseReportQueries.ToReportRow from the
 * user, the date, the version id and the signature kind.
 */
namespace Melsano.Signer.Site.Services.Reports.Models
{
    public class SignedTermsOfUseRowModel
    {
        public string Name { get; set; }
        [SocialNameColumn]
        public string SocialName { get; set; }
        public string Email { get; set; }
        public string SignatureDate { get; set; }
        public string Version { get; set; }
        public string SignatureType { get; set; }
    }
}
