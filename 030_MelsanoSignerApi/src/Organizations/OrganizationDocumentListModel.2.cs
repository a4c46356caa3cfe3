/*
 * One entry of an organization's document list: id, name, creation and update times with offsets,
 * its folder, an optional type and a status.
 */
using System;
using Melsano.Signer.Api.Folders;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationDocumentListModel
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public DateTimeOffset CreationDate { get; set; }
		public DateTimeOffset UpdateDate { get; set; }
		public FolderInfoModel Folder { get; set; }
		public DocumentTypes? Type { get; set; }
		public DocumentStatus Status { get; set; }
	}
}
