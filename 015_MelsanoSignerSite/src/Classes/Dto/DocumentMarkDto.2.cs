using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentMark;
using System;

namespace Melsano.Signer.Site.Classes.Dto
{
    /// <summary>
    /// Defines a mark on PDF documents.
    /// <br/>
    /// This type is documented in ApiSpecification.
    /// </summary>
    public class DocumentMarkDto
    {
        public DocumentMarkDto() { }

        /// <summary>
        /// Copies only geometry, page and font size; Type, flags, image data and ids stay at their
        /// defaults.
        /// </summary>
        public DocumentMarkDto(DocumentMarkPositionModel position)
        {
            TopLeftX = position.TopLeftX;
            TopLeftY = position.TopLeftY;
            Width = position.Width;
            Height = position.Height;
            PageNumber = position.PageNumber;
            FontSize = position.FontSize;
        }
        
        /// <summary>
        /// Copies every property of the entity, including Id, so the result mirrors a stored mark.
        /// </summary>
        public DocumentMarkDto(Entities.DocumentMark dm)
        {
            Id = dm.Id;
            Type = dm.Type;
            IsPrePositioned = dm.IsPrePositioned;
            IsReadyToBeStamped = dm.IsReadyToBeStamped;
            IsStampedOnCMS = dm.IsStampedOnCMS;
            TopLeftX = dm.TopLeftX;
            TopLeftY = dm.TopLeftY;
            Width = dm.Width;
            Height = dm.Height;
            PageNumber = dm.PageNumber;
            ImageBlobStorageFolder = dm.ImageBlobStorageFolder;
            ImageStorageId = dm.ImageStorageId;
            ImageMimeType = dm.ImageMimeType;
            HideSignerInformation = dm.HideSignerInformation;
            AlignTextOnTop = dm.AlignTextOnTop;
            FlowActionId = dm.FlowActionId;
            SignRuleUserId = dm.SignRuleUserId;
            FontSize = dm.FontSize;
        }

        /// <summary>
        /// Id stays null and IsPrePositioned, HideSignerInformation and AlignTextOnTop stay false;
        /// image folder, image id and MIME type are optional and default to null.
        /// </summary>
        public DocumentMarkDto(DocumentMarkType type, DocumentMarkPositionModel position, Guid? flowActionId, bool isReadyToBeStamped = false, bool isStampedOnCMS = false, BlobStorageFolders? imageFolder = null, string imageStorageId = null, string imageMimeType = null, Guid? signRuleUserId = null)
        {
            Type = type;
            IsReadyToBeStamped = isReadyToBeStamped;
            IsStampedOnCMS = isStampedOnCMS;
            TopLeftX = position.TopLeftX;
            TopLeftY = position.TopLeftY;
            Width = position.Width;
            Height = position.Height;
            PageNumber = position.PageNumber;
            ImageBlobStorageFolder = imageFolder;
            ImageStorageId = imageStorageId;
            ImageMimeType = imageMimeType;
            FlowActionId = flowActionId;
            SignRuleUserId = signRuleUserId;
            FontSize = position.FontSize;
        }

        /// <summary>
        /// Returns only the six placement values, so an entity-to-DTO-to-position round trip drops
        /// type, flags and ids.
        /// </summary>
        public DocumentMarkPositionModel ToDocumentMarkPositionModel() => new ()
        {
            TopLeftX = this.TopLeftX,
            TopLeftY = this.TopLeftY,
            Width = this.Width,
            Height = this.Height,
            PageNumber = this.PageNumber,
            FontSize = FontSize
        };

        /// <summary>
        /// Copies every property except Id, so a DTO built from a stored entity and converted back
        /// does not carry that entity's Id.
        /// </summary>
        public Entities.DocumentMark ToDocumentMark() => new ()
        {
            Type = Type,
            IsPrePositioned = IsPrePositioned,
            IsReadyToBeStamped = IsReadyToBeStamped,
            IsStampedOnCMS = IsStampedOnCMS,
            TopLeftX = TopLeftX,
            TopLeftY = TopLeftY,
            Width = Width,
            Height = Height,
            PageNumber = PageNumber,
            ImageBlobStorageFolder = ImageBlobStorageFolder,
            ImageStorageId = ImageStorageId,
            ImageMimeType = ImageMimeType,
            HideSignerInformation= HideSignerInformation,
            AlignTextOnTop = AlignTextOnTop,
            FlowActionId = FlowActionId,
            SignRuleUserId = SignRuleUserId,
            FontSize = FontSize
        };

        /// <summary>
        /// Null unless the DTO was built by the entity constructor, the only place Id is set.
        /// </summary>
        public Guid? Id { get; set; }
        public DocumentMarkType Type { get; set; }
        public bool IsPrePositioned { get; set; }
        public bool IsReadyToBeStamped { get; set; }
        public bool IsStampedOnCMS { get; set; }
        public double TopLeftX { get; set; }
        public double TopLeftY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Nullable and copied as is in every direction; no constructor supplies a default page.
        /// </summary>
        public int? PageNumber { get; set; }
        public BlobStorageFolders? ImageBlobStorageFolder { get; set; }
        public string? ImageStorageId { get; set; }
        public string? ImageMimeType { get; set; }
        public bool HideSignerInformation { get; set; }
        public bool AlignTextOnTop { get; set; }
        public Guid? FlowActionId { get; set; }
        public Guid? SignRuleUserId { get; set; }
        public double? FontSize { get; set; }
    }
}
