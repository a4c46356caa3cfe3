/*
 * Carries a snapshot of one document as plain settable properties with no logic: identity and file
 * metadata, status and who changed it, folder, organization and creator, dates, tags, and signing
 * options such as signature type, timestamping, access validation and signer positioning.
 * CreatorModel is the nested shape for the creator, and several members are marked SwaggerExclude.
 */
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.SecurityContexts;
using Melsano.Signer.Api.Users;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentInfoModel
    {
        public Guid Id { get; set; }
        [SwaggerExclude]
        public string QRCode { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }
        public string Filename { get; set; }
        public long FileSize { get; set; }
        public string MimeType { get; set; }
        public bool HasSignature { get; set; }
        /// <summary>
        /// Nullable, unlike HasSignature, so the model can carry no answer at all as well as true
        /// or false.
        /// </summary>
        public bool? HasDetectedPreExistingSignatures { get; set; }
        public DocumentStatus Status { get; set; }
        public bool IsConcluded { get; set; }
        public FolderInfoModel Folder { get; set; }
        public OrganizationInfoModel Organization { get; set; }
        [SwaggerExclude]
        public bool IsOwner { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public DateTimeOffset UpdateDate { get; set; }
        /// <summary>
        /// Null when no expiration is set; nothing here computes ExpirationDateWithoutTime from it,
        /// so the two are filled independently.
        /// </summary>
        public DateTimeOffset? ExpirationDate { get; set; }
        public string ExpirationDateWithoutTime { get; set; }
        public CreatorModel CreatedBy { get; set; }
        [SwaggerExclude]
        public DocumentTypes? Type { get; set; }
        public string Description { get; set; }
        [SwaggerExclude]
        public NotaryTypes? NotaryType { get; set; }
        [SwaggerExclude]
        public bool HasExternalFlow { get; set; }
        public bool AllowOperators { get; set; }
        public bool CentralizedLinkRequiresDigitalSignature { get; set; }
        public bool ForceCadesSignature { get; set; }
        public bool IsScanned { get; set; }
        public bool IsEnvelope { get; set; }
        //Status
        public AgentDisplayModel StatusUpdatedBy { get; set; }
        public string StatusUpdateReason { get; set; }
        /// <summary>
        /// No initializer, so Tags stays null unless set, rather than an empty list.
        /// </summary>
        public List<DocumentTagModel> Tags { get; set; }
        public SignatureTypes SignatureType { get; set; }
        public SecurityContextSimpleModel SecurityContext { get; set; }
        /// <summary>
        /// TimestampEnabled and AccessValidationType can be absent, while SignatureType and
        /// AutomaticSignaturePositioning always hold an enum value, the zero member by default.
        /// </summary>
        public bool? TimestampEnabled { get; set; }
        public DocumentAccessValidationType? AccessValidationType { get; set; }
        public AutomaticSignaturePositioningModes AutomaticSignaturePositioning { get; set; }
        public int? SignatureSheetFirstPage { get; set; }
        /// <summary>
        /// Starts as true, as does ShowSignerIdentifier, so a payload that omits either keeps true
        /// rather than false.
        /// </summary>
        public bool SignerPositioningEnabled { get; set; } = true;
        public bool ShowSignerIdentifier { get; set; } = true;
    }

    /// <summary>
    /// Used by CreatedBy; SocialName is a separate field from Name and may be null.
    /// </summary>
    public class CreatorModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string SocialName { get; set; }
    }
}
