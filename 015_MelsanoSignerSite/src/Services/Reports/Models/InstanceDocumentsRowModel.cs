/*
 * One row of an instance documents report. ReportHelper.SetDocumentReportData fills the shared
 * columns, but not MimeType, IsDeleted or IsEnvelope.
 */
namespace Melsano.Signer.Site.Services.Reports.Models
{
    public class InstanceDocumentsRowModel : IDocumentReportRow
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string MimeType { get; set; }
        /// <summary>
        /// These flags are strings rather than bools, so the caller supplies their text.
        /// </summary>
        public string IsDeleted { get; set; }
        public string IsEnvelope { get; set; }
        public string Status { get; set; }
        public string CreationDate { get; set; }
        public string UpdateDate { get; set; }
        public string CreatedBy { get; set; }
        [SocialNameColumn]
        public string CreatedBySocialName { get; set; }
        public string CreatorEmailAddress { get; set; }
        public string CreatorIdentifier { get; set; }
        public string Organization { get; set; }
    }
}
