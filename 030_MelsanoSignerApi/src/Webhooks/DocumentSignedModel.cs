/*
 * Webhook payload for a signed document: the shared fields plus the Signature.
 */
using Melsano.Signer.Api.FlowActions;

namespace Melsano.Signer.Api.Webhooks
{
    public class DocumentSignedModel : DocumentInformationModel
    {
        public SignatureModel Signature { get; set; }

        public DocumentSignedModel() { }
        /// <summary>
        /// Fills only the base fields; Signature must be set afterwards.
        /// </summary>
        public DocumentSignedModel(DocumentInformationModel model) : base(model) { }
    }
}
