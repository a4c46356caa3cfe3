/*
 * Row of the signed terms of use report; ToReportRow in SignedTermsOfUseReportQueries fills it
 * with formatted and localized strings.
 */
namespace Melsano.Signer.Site.Services.Reports.Models
{
    public class SignedTermsOfUseRowModel
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string SignatureDate { get; set; }
        public string Version { get; set; }
        public string SignatureType { get; set; }
    }
}
