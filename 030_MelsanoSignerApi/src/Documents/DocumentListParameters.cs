/*
 * Query parameters for listing documents. AdvancedSearchParameters adds document, participant, tag
 * and deletion filters to paginated search, and DocumentListParameters adds status, folder, type,
 * organization and table-style fields. A signature batch request uses an instance as its selection
 * criteria whenever its DocumentListParams is non-null.
 */
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.FlowActions;
using Melsano.Spa.Api;
using Newtonsoft.Json;
using System;

namespace Melsano.Signer.Api.Documents
{
    public class AdvancedSearchParameters : PaginatedSearchParams
    {
        public DocumentQueryTypes? QueryType { get; set; }

        public string ParticipantQ { get; set; }

        public ParticipantQueryTypes? ParticipantQueryType { get; set; }

        public string Tags { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// The parameterless constructor only delegates to the paginated base.
        /// </summary>
        public AdvancedSearchParameters() : base()
        {
        }
        public ParticipantSituation? ParticipantSituation { get; set; }
    }

    /// <summary>
    /// Organization type and folder type both default to Normal, so a request that omits them keeps
    /// Normal instead of null.
    /// </summary>
    public class DocumentListParameters : AdvancedSearchParameters
    {
        public bool IsConcluded { get; set; }

        public DocumentFilterStatus? Status { get; set; }

        [SwaggerExclude]
        public bool? PendingForMe { get; set; }

        /// <summary>
        /// Identifier of Organization (visible only if authenticated as API Key)
        /// </summary>
        [SwaggerExclude]
        public Guid? OrganizationId { get; set; }

        public Guid? FolderId { get; set; }

        public DocumentTypes? DocumentType { get; set; }

        /// <summary>
        /// This separate boolean sits beside the nullable DocumentType, and the two are set
        /// independently.
        /// </summary>
        public bool FilterByDocumentType { get; set; }

        [SwaggerExclude]
        public bool FilterByPendingSignature { get; set; }

        /// <summary>
        /// Organization type
        /// </summary>
        [SwaggerExclude]
        public OrganizationType? OrganizationType { get; set; } = Api.OrganizationType.Normal;

        /// <summary>
        /// Folder type
        /// </summary>
        public FolderType FolderType { get; set; } = Api.FolderType.Normal;
        public int DashboardMode { get; set; }
        public int Start { get; set; }
        public int Length { get; set; }
        public string Search { get; set; }
        public int OrderColumn { get; set; }
        public string OrderDirection { get; set; }
        public Guid? SubmittedById { get; set; }
        public Guid? TagId { get; set; }
    }
}
