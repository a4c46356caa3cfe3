/*
 * Gathers what a public action page needs for one ticket. It holds the document, its files and
 * attachments, the pending action with the other actions of the flow, the participant's identity
 * details and page-display flags. ActionStatus always holds a status, while the two rule-user
 * statuses are nullable and can stay unset. Identifier and IdentifierType describe one identifier,
 * and Identifiers holds a list of them.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// What a public action page (a signer or approver opening a ticket link) shows (written from
    /// the site's converter).
    /// </summary>
    public class PublicActionInfoModel
    {
        public Guid FlowActionId { get; set; }
        public DocumentInfoModel Document { get; set; }
        public List<AttachmentModel> Attachments { get; set; }
        public FlowActionModel PendingFlowAction { get; set; }
        public ActionStatus ActionStatus { get; set; }
        public ActionStatus? SignRuleUserStatus { get; set; }
        public ActionStatus? RuleUserStatus { get; set; }
        public string Identifier { get; set; }
        public List<UserIdentifierModel> Identifiers { get; set; }
        public IdentifierTypes? IdentifierType { get; set; }
        public string EmailAddress { get; set; }
        public string Name { get; set; }
        public Guid? UserId { get; set; }
        /// <summary>
        /// Travels next to PendingSignatureTickets, so one response carries both the expiry flag
        /// and the ticket list.
        /// </summary>
        public bool IsTicketExpired { get; set; }
        public List<DocumentFileModel> Files { get; set; }
        public List<string> PendingSignatureTickets { get; set; }
        public List<FlowActionInfoModel> FlowActions { get; set; }
        public bool HideDownloadOptionForPendingDocuments { get; set; }
        public string SocialName { get; set; }
        public bool IsDocumentPaused { get; set; }
        public Clickwrap.ClickwrapTermModel Term { get; set; }
    }
}
