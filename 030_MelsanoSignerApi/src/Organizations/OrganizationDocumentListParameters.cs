/*
 * Filters for listing an organization's documents on top of PaginatedSearchParams: optional
 * status, folder, tag and document type, a deleted flag, and start, length, search and ordering
 * values.
 */
using Melsano.Spa.Api;
using System;

namespace Melsano.Signer.Api.Organizations
{
    public class OrganizationDocumentListParameters : PaginatedSearchParams
    {
        public DocumentStatus? Status { get; set; }
        public Guid? FolderId { get; set; }
        /// <summary>
        /// Starts as FolderType.Normal unless set.
        /// </summary>
        public FolderType FolderType { get; set; } = FolderType.Normal;
        public bool FilterByDocumentType { get; set; }
        public DocumentTypes? DocumentType { get; set; }
        public bool IsDeleted { get; set; }
        public int Start { get; set; }
        public int Length { get; set; }
        public string Search { get; set; }
        public int OrderColumn { get; set; }
        public string OrderDirection { get; set; }
        public Guid? TagId { get; set; }
    }
}
