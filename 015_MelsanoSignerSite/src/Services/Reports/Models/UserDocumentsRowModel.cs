/*
 * One row of a user documents report. ReportHelper.SetDocumentWithFlowReportData fills every
 * column here.
 */
namespace Melsano.Signer.Site.Services.Reports.Models
{
    public class UserDocumentsRowModel : IDocumentWithFlowReportRow
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public string CreationDate { get; set; }
        public string UpdateDate { get; set; }
        public int SignaturesCount { get; set; }
        /// <summary>
        /// Signers lists direct signers first, then sign-rule users, each on its own CRLF-separated
        /// line.
        /// </summary>
        public string Signers { get; set; }
        public string Approvers { get; set; }
        public string Observers { get; set; }
        public string CreatedBy { get; set; }
        [SocialNameColumn]
        public string CreatedBySocialName { get; set; }
        public string CreatorEmailAddress { get; set; }
        public string CreatorIdentifier { get; set; }
        public string Organization { get; set; }
    }
}
