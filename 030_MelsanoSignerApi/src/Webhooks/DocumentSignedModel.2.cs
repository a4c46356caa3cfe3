/*
 * Webhook payload for a signature: base document information plus the signature details.
 */
using Melsano.Signer.Api.FlowActions;

namespace Melsano.Signer.Api.Webhooks
{

    public class DocumentSignedModel : DocumentInformationModel
    {

        /// <summary>
        /// Informações da assinatura realizada no documento
        /// </summary>
        public SignatureModel Signature { get; set; }

        public DocumentSignedModel()
        {
        }

        /// <summary>
        /// Copies the shared document fields from model; Signature starts null and is set
        /// afterwards.
        /// </summary>
        public DocumentSignedModel(DocumentInformationModel model) : base(model)
        {
        }

    }

}
