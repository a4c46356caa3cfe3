/*
 * Webhook payload for a concluded document, carrying only the base document information.
 */
namespace Melsano.Signer.Api.Webhooks
{

    public class DocumentConcludedModel : DocumentInformationModel
    {
        public DocumentConcludedModel()
        {
        }

        public DocumentConcludedModel(DocumentInformationModel model) : base(model)
        {
        }

    }

}
