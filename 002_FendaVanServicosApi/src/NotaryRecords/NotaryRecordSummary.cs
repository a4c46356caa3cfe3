/*
 * Service summary narrowed to notary records by adding the record type.
 */
using FendaVan.Servicos.Api.NotaryServices;

namespace FendaVan.Servicos.Api.NotaryRecords
{
    public class NotaryRecordSummary : NotaryServiceSummary
    {
        public string RecordType { get; set; }
    }
}
