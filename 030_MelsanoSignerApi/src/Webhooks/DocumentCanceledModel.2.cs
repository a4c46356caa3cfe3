using Melsano.Spa.Api.Agents;

namespace Melsano.Signer.Api.Webhooks
{

    /// <summary>
    /// Webhook payload for a cancelled document, with who cancelled it and why.
    /// </summary>
    public class DocumentCanceledModel : DocumentInformationModel
    {

        /// <summary>
        /// O agente que cancelou o documento (pessoa física ou física)
        /// </summary>
        public AgentModel CanceledBy { get; set; }

        /// <summary>
        /// Motivo de cancelamento do documento informado no cancelamento
        /// </summary>
        public string Reason { get; set; }

        public DocumentCanceledModel()
        {
        }

        /// <summary>
        /// Copies the shared document fields; CanceledBy and Reason start null.
        /// </summary>
        public DocumentCanceledModel(DocumentInformationModel model) : base(model)
        {
        }

    }

}
