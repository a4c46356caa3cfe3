/*
 * Input for a service note, holding only its text content.
 */
namespace FendaVan.Servicos.Api.NotaryServices
{
    public class ServiceNoteData
    {
        public string Content { get; set; }
    }
}
