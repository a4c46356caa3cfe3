/*
 * Webhook payload for a concluded document, adding nothing to the shared fields.
 */
namespace Melsano.Signer.Api.Webhooks
{
    public class DocumentConcludedModel : DocumentInformationModel
    {
        public DocumentConcludedModel() { }
        public DocumentConcludedModel(DocumentInformationModel model) : base(model) { }
    }
}
