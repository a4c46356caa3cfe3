/*
 * Records one user's relation to one document: whether it is pending for them, which access routes
 * apply, and optional approver, signer and rule links. It also holds the document status and
 * update time so they can be queried on this row.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Melsano.Signer.Site.Entities
{
    public class DocumentUser
    {
        public Guid Id { get; set; }
        public bool IsPending { get; set; }
        public bool UserHasFlowAction { get; set; }
        public bool UserHasFolderAccess { get; set; }
        public bool UserHasSubscriptionAccess { get; set; }

        public Guid DocumentId { get; set; }
        public Document Document { get; set; }
        [NotMapped]
        public DocumentStatus? Status { get; set; }

        [MaxLength(3)]
        public string DocumentStatusCode
        {
            // Null Status maps to a null column both ways, so an unknown status is kept instead of
            // falling back to the enum's default.
            get { return Status == null ? null : EnumEncoding.GetCode(Status.Value); }
            set { Status = value == null ? null : EnumEncoding.GetValue<DocumentStatus>(value); }
        }

        public DateTime? DocumentUpdateDateUtc { get; set; }

        public Guid UserId { get; set; }
        public User User { get; set; }

        public Guid? ApproverId { get; set; }
        public Approver Approver { get; set; }

        public Guid? SignerId { get; set; }
        public Signer Signer { get; set; }

        public Guid? SignRuleId { get; set; }
        public SignRule SignRule { get; set; }

        public Guid? ApproverRuleId { get; set; }
        public ApproverRule ApproverRule { get; set; }
    }
}
