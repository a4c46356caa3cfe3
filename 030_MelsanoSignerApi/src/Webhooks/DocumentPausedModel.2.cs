/*
 * Webhook payload for a paused document: base document information plus who paused it and the
 * reason.
 */
using Melsano.Spa.Api.Agents;

namespace Melsano.Signer.Api.Webhooks
{
	public class DocumentPausedModel : DocumentInformationModel
	{
        public AgentModel PausedBy { get; set; }

        public string Reason { get; set; }

        public DocumentPausedModel() { }

        public DocumentPausedModel(DocumentInformationModel model)
            : base(model) { }
    }
}
