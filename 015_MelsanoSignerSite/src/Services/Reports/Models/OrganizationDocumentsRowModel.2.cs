/*
 * Row of an organization documents report, carrying the flow report columns plus file size and the
 * deleted and envelope flags.
 */
namespace Melsano.Signer.Site.Services.Reports.Models
{
    public class OrganizationDocumentsRowModel : IDocumentWithFlowReportRow
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// File size and SignaturesCount are the only numeric columns; the rest are display
        /// strings, with dates formatted by the identifier handler.
        /// </summary>
        public long FileSize { get; set; }
        public string IsDeleted { get; set; }
        public string IsEnvelope { get; set; }
        public string Status { get; set; }
        public string CreationDate { get; set; }
        public string UpdateDate { get; set; }
        public int SignaturesCount { get; set; }
        public string Signers { get; set; }
        public string Approvers { get; set; }
        public string Observers { get; set; }
        public string CreatedBy { get; set; }
        public string CreatorEmailAddress { get; set; }
        public string CreatorIdentifier { get; set; }
        public string Organization { get; set; }
    }
}
