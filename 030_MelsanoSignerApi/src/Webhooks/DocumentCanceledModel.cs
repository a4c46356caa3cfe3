/*
 * Webhook payload for a canceled document: shared fields plus who canceled it and the reason.
 */
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Webhooks
{
    public class DocumentCanceledModel : DocumentInformationModel
    {
        public AgentDisplayModel CanceledBy { get; set; }

        public string Reason { get; set; }

        public DocumentCanceledModel() { }
        /// <summary>
        /// Fills only the base fields; CanceledBy and Reason must be set afterwards.
        /// </summary>
        public DocumentCanceledModel(DocumentInformationModel model) : base(model) { }
    }
}
