/*
 * Completion result that also returns the resulting WebSignatureSummary.
 */
namespace FendaVan.Servicos.Api.WebSignatures
{
    public class CompleteWebSignatureResponse : CompleteSignatureResponse
    {
        public WebSignatureSummary Signature { get; set; }
    }
}
