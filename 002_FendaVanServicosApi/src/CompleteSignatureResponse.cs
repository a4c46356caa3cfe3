/*
 * Signature completion result: a Success flag and its ValidationResultsModel details.
 */
namespace FendaVan.Servicos.Api
{
    public class CompleteSignatureResponse
    {
        public bool Success { get; set; }
        public ValidationResultsModel ValidationResults { get; set; }
    }
}
