/*
 * Webhook payload for a resumed document: shared fields plus who resumed it.
 */
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Webhooks
{
    public class DocumentResumedModel : DocumentInformationModel
    {
        public AgentDisplayModel ResumedBy { get; set; }

        public DocumentResumedModel() { }
        /// <summary>
        /// Fills only the base fields; ResumedBy must be set afterwards.
        /// </summary>
        public DocumentResumedModel(DocumentInformationModel model) : base(model) { }
    }
}
