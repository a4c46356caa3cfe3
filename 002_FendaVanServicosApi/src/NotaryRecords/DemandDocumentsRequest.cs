/*
 * Free-text description of the documents still missing.
 */
namespace FendaVan.Servicos.Api.NotaryRecords
{
    public class DemandDocumentsRequest
    {
        public string MissingDocuments { get; set; }
    }
}
