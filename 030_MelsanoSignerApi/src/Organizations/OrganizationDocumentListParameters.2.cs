/*
 * Paginated filter for an organization's documents by optional status, folder and document type,
 * plus a FilterByDocumentType flag; FolderType starts as Normal unless set.
 */
using System;
using Melsano.Spa.Api;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationDocumentListParameters : PaginatedSearchParams
	{
		public DocumentStatus? Status { get; set; }
		public Guid? FolderId { get; set; }
		public FolderType FolderType { get; set; } = FolderType.Normal;
		public bool FilterByDocumentType { get; set; }
		public DocumentTypes? DocumentType { get; set; }
	}
}
