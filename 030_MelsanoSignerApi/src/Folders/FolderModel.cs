/*
 * Folder request and response shapes cover creation, updating the name and access list,
 * relocation, deletion with a destination, and listings with document counts. Several models
 * inherit FolderInfoModel, so id, name, parent and organization name share one definition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Users;
using AgentTypes = Melsano.Spa.Api.AgentTypes;

namespace Melsano.Signer.Api.Folders
{

    public class FolderAccessModel
    {
        public Guid? Id { get; set; }

        /// <summary>
        /// AgentTypes resolves through the alias to the type in the Spa API namespace, not to any
        /// same-named type in this one.
        /// </summary>
        public AgentTypes AgentType { get; set; }

        /// <summary>
        /// Roles are kept separately for the folder and for the organization, and both may be null.
        /// </summary>
        public IEnumerable<Roles>? FolderRoles { get; set; }

        public IEnumerable<Roles>? OrganizationRoles { get; set; }

        public Guid AgentId { get; set; }
        public string? AgentName { get; set; }
        public string? UserIdentifier { get; set; }
        public List<UserIdentifierModel>? Identifiers { get; set; }

        public string? ApplicationOrganizationName { get; set; }
    }

    public class FolderContentItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsConcluded { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public DateTimeOffset UpdateDate { get; set; }
        public DocumentStatus Status { get; set; }
    }

    public class FolderCountModel : FolderInfoModel
    {
        public int TotalDocuments { get; set; }
    }

    public class FolderCreateRequest
    {
        /// <summary>
        /// By default, Required on a string rejects null, empty and whitespace-only names.
        /// </summary>
        [Required]
        public string Name { get; set; }
        public Guid? ParentId { get; set; }

        [SwaggerExclude]
        public Guid? OrganizationId { get; set; }
    }

    /// <summary>
    /// DestinationFolderId and DestinationOrganizationId are both optional, and nothing here checks
    /// which of them the chosen DeleteAction needs.
    /// </summary>
    public class FolderDeleteRequest
    {
        public DeleteAction DeleteAction { get; set; }

        [SwaggerExclude]
        public Guid? DestinationOrganizationId { get; set; }
        public Guid? DestinationFolderId { get; set; }
    }

    public class FolderDetailsModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public List<FolderAccessModel>? FolderAccesses { get; set; }
    }

    public class FolderInfoModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        public string OrganizationName { get; set; }
    }

    public class FolderOrganizationModel : FolderInfoModel
    {
        public OrganizationInfoModel? Organization { get; set; }
    }

    public class FolderRecentResponse
    {
        public int Total { get; set; }

        public List<FolderCountModel> Folders { get; set; }
    }

    public class FolderUpdateLocationRequest
    {
        public Guid? OrganizationId { get; set; }
        public Guid? ParentId { get; set; }
    }

    public class FolderUpdateRequest
    {
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Required on a list rejects only null, so an empty access list passes validation.
        /// </summary>
        [Required]
        public List<FolderAccessModel> FolderAccesses { get; set; }
    }
}
