/*
 * Wraps a single free-text Reason string for a rejection.
 */
namespace FendaVan.Servicos.Api
{
    public class RejectionInfo
    {
        public string Reason { get; set; }
    }
}
