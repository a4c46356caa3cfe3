/*
 * Row of an instance documents report; ReportHelper.SetDocumentReportData fills the shared
 * columns, with dates already formatted as text.
 */
namespace Melsano.Signer.Site.Services.Reports.Models
{
    public class InstanceDocumentsRowModel : IDocumentReportRow
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string MimeType { get; set; }
        /// <summary>
        /// The deleted and envelope flags are kept as strings, so the row holds display text, not
        /// booleans.
        /// </summary>
        public string IsDeleted { get; set; }
        public string IsEnvelope { get; set; }
        public string Status { get; set; }
        public string CreationDate { get; set; }
        public string UpdateDate { get; set; }
        public string CreatedBy { get; set; }
        public string CreatorEmailAddress { get; set; }
        public string CreatorIdentifier { get; set; }
        public string Organization { get; set; }
    }
}
