/*
 * Common document fields for webhook payloads; each single-document event model derives from it
 * and passes an existing instance to its copy constructor before setting its own members.
 */
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Api.Organizations;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Webhooks
{
    public class DocumentInformationModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public DateTimeOffset CreationDate { get; set; }

        public DateTimeOffset UpdateDate { get; set; }

        public FolderInfoModel Folder { get; set; }

        public OrganizationInfoModel Organization { get; set; }

        public CreatorModel CreatedBy { get; set; }

        public DocumentInformationModel() { }

        /// <summary>
        /// Copies all seven members by assignment, so the Folder, Organization and CreatedBy
        /// objects are shared with the source, not cloned; a null model throws
        /// NullReferenceException.
        /// </summary>
        public DocumentInformationModel(DocumentInformationModel model)
        {
            Id = model.Id;
            Name = model.Name;
            Folder = model.Folder;
            Organization = model.Organization;
            CreationDate = model.CreationDate;
            UpdateDate = model.UpdateDate;
            CreatedBy = model.CreatedBy;
        }
    }
}
