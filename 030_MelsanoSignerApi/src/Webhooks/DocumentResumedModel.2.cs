/*
 * Webhook payload for a resumed document: base document information plus who resumed it.
 */
using Melsano.Spa.Api.Agents;

namespace Melsano.Signer.Api.Webhooks
{
	public class DocumentResumedModel : DocumentInformationModel
	{
		public AgentModel ResumedBy { get; set; }

		public DocumentResumedModel() { }

        public DocumentResumedModel(DocumentInformationModel model)
            : base(model) { }
    }
}
