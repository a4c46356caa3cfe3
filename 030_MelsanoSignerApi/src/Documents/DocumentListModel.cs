/*
 * List-row view of a document with folder, type, tags and flags, plus a FlowActionPendingModel
 * naming pending signer, approver or rule identifiers. The constructor fills Actions with an empty
 * instance, so it is never null after construction.
 */
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Api.Organizations;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentListModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public DateTimeOffset CreationDate { get; set; }

        public DateTimeOffset UpdateDate { get; set; }

        public FolderInfoModel Folder { get; set; }

        [SwaggerExclude]
        public OrganizationInfoModel Organization { get; set; }
        
        public DocumentTypes? Type { get; set; }

        [SwaggerExclude]
        public bool IsOwner { get; set; }

        [SwaggerExclude]
        public bool PendingForUser { get; set; }

        [SwaggerExclude]
        public FlowActionPendingModel Actions { get; set; }

        public List<DocumentTagModel> Tags { get; set; }

        /// <summary>
        /// Every identifier in the new Actions starts null, meaning no pending action until one is
        /// set.
        /// </summary>
        public DocumentListModel()
        {
            Actions = new FlowActionPendingModel();
        }
    }

    public class FlowActionPendingModel
    {
        public Guid? SignerId { get; set; }

        public Guid? ApproverId { get; set; }

        public Guid? SignRuleId { get; set; }

        public Guid? ApproverRuleId { get; set; }
    }
}
