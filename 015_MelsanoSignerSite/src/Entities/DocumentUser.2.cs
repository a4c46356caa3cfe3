/*
 * Entity linking a user to a document, with access flags, a pending flag, an optional approver,
 * signer and rules, and a copy of the document status and update time; DocumentFilter joins these
 * rows to tags through DocumentId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Spa.Engine;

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
        public string? DocumentStatusCode
        {
            // A null Status is stored as a null code and read back as null; any other value goes
            // through EnumEncoding in both directions.
            get => Status.HasValue != false ? EnumEncoding.GetCode(Status.Value) : null;
            set => Status = value != null ? EnumEncoding.GetValue<DocumentStatus>(value) : default(DocumentStatus?);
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
