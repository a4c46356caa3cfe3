/*
 * Webhook payload for a refused document: the shared fields plus the Refusal.
 */
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Refusal;

namespace Melsano.Signer.Api.Webhooks
{
    public class DocumentRefusedModel : DocumentInformationModel
    {
        public RefusalModel Refusal { get; set; }

        public DocumentRefusedModel() { }
        /// <summary>
        /// Fills only the base fields; Refusal must be set afterwards.
        /// </summary>
        public DocumentRefusedModel(DocumentInformationModel model) : base(model) { }
    }
}
