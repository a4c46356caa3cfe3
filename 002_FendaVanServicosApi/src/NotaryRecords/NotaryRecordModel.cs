/*
 * Detailed record view that adds the description, missing-document text and draft to the summary.
 */
namespace FendaVan.Servicos.Api.NotaryRecords
{
    public class NotaryRecordModel : NotaryRecordSummary
    {
        public string RecordDescription { get; set; }
        public string MissingDocuments { get; set; }
        public string RecordDraft { get; set; }
    }
}
