/*
 * File update request that also carries new record draft text.
 */
namespace FendaVan.Servicos.Api.NotaryRecords
{
    public class NotaryRecordUpdateDraftRequest : UpdateFilesRequest
    {
        public string RecordDraft { get; set; }
    }
}
