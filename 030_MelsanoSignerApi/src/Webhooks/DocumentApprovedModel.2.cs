/*
 * Webhook payload for an approval: the base document information plus the approval details.
 */
using Melsano.Signer.Api.FlowActions;

namespace Melsano.Signer.Api.Webhooks
{

    public class DocumentApprovedModel : DocumentInformationModel
    {

        /// <summary>
        /// Informações da aprovação realizada no documento
        /// </summary>
        public ApprovalModel Approval { get; set; }

        public DocumentApprovedModel()
        {
        }

        /// <summary>
        /// Copies the shared document fields from model; Approval starts null and is set
        /// afterwards.
        /// </summary>
        public DocumentApprovedModel(DocumentInformationModel model) : base(model)
        {
        }

    }

}
