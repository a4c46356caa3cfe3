/*
 * Webhook payload for a paused document: shared fields plus who paused it and the reason.
 */
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Webhooks
{
    public class DocumentPausedModel : DocumentInformationModel
    {
        public AgentDisplayModel PausedBy { get; set; }

        public string Reason { get; set; }

        public DocumentPausedModel() { }
        /// <summary>
        /// Fills only the base fields; PausedBy and Reason must be set afterwards.
        /// </summary>
        public DocumentPausedModel(DocumentInformationModel model) : base(model) { }
    }
}
