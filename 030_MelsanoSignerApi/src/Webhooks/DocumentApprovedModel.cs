/*
 * Webhook payload for an approved document: the shared document fields plus the Approval.
 */
using Melsano.Signer.Api.FlowActions;

namespace Melsano.Signer.Api.Webhooks
{
    public class DocumentApprovedModel : DocumentInformationModel
    {
        public ApprovalModel Approval { get; set; }

        public DocumentApprovedModel() { }
        /// <summary>
        /// Fills only the base fields; Approval must be set afterwards.
        /// </summary>
        public DocumentApprovedModel(DocumentInformationModel model) : base(model) { }
    }
}
