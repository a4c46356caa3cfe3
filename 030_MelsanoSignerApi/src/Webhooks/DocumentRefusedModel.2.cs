/*
 * Webhook payload for a refusal: base document information plus the refusal details.
 */
using Melsano.Signer.Api.Refusal;

namespace Melsano.Signer.Api.Webhooks
{

    public class DocumentRefusedModel : DocumentInformationModel
    {

        /// <summary>
        /// Informações da recusa realizada no documento
        /// </summary>
        public RefusalModel Refusal { get; set; }

        public DocumentRefusedModel()
        {
        }

        /// <summary>
        /// Copies the base fields; Refusal is left null for the caller to fill.
        /// </summary>
        public DocumentRefusedModel(DocumentInformationModel model) : base(model)
        {
        }

    }

}
