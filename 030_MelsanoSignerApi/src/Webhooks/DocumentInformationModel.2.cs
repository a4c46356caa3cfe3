using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Api.Organizations;
using System;

namespace Melsano.Signer.Api.Webhooks
{

    /// <summary>
    /// Document data common to every document webhook payload.
    /// </summary>
    public class DocumentInformationModel
    {

        /// <summary>
        /// Id do documento
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Nome do documento
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Data de criação do documento
        /// </summary>
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Data da última modificação do documento
        /// </summary>
        public DateTimeOffset UpdateDate { get; set; }

        /// <summary>
        /// Dados da pasta onde o documento está armazenado
        /// </summary>
        public FolderInfoModel Folder { get; set; }

        /// <summary>
        /// Dados da organização onde o documento está armazenado
        /// </summary>
        public OrganizationInfoModel Organization { get; set; }

        /// <summary>
        /// Dados do itenficador do criador do documento.
        /// </summary>
        public CreatorModel CreatedBy { get; set; }

        public DocumentInformationModel()
        {
        }

        /// <summary>
        /// Shallow copy: Folder, Organization and CreatedBy stay shared with the source object. A
        /// null model throws.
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
