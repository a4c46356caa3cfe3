using System;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Dto
{
    using Api = Melsano.Signer.Api;

    public class DocumentMarkDto
    {
        public DocumentMarkDto() { }

        /// <summary>
        /// Takes only the geometry and the font size. Id stays null, Type keeps its default value
        /// and every flag is false, so the caller sets those afterwards if they are needed.
        /// </summary>
        public DocumentMarkDto(Api.DocumentMark.DocumentMarkPositionModel position)
        {
            TopLeftX = position.TopLeftX;
            TopLeftY = position.TopLeftY;
            Width = position.Width;
            Height = position.Height;
            PageNumber = position.PageNumber;
            FontSize = position.FontSize;
        }

        /// <summary>
        /// Makes a full copy from the stored entity, and it is the only constructor that fills Id.
        /// </summary>
        public DocumentMarkDto(Entities.DocumentMark dm)
        {
            Id = dm.Id;
            Type = dm.Type;
            IsPrePositioned = dm.IsPrePositioned;
            IsAutoPositioned = dm.IsAutoPositioned;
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
        /// Id, IsPrePositioned, IsAutoPositioned, HideSignerInformation and AlignTextOnTop are not
        /// parameters here, so they keep their defaults of null and false.
        /// </summary>
        public DocumentMarkDto(Api.DocumentMarkType type, Api.DocumentMark.DocumentMarkPositionModel position, Guid? flowActionId, bool isReadyToBeStamped = false, bool isStampedOnCMS = false, BlobStorageFolders? imageFolder = null, string imageStorageId = null, string imageMimeType = null, Guid? signRuleUserId = null)
        {
            this.Type = type;
            this.IsReadyToBeStamped = isReadyToBeStamped;
            this.IsStampedOnCMS = isStampedOnCMS;
            this.TopLeftX = position.TopLeftX;
            this.TopLeftY = position.TopLeftY;
            this.Width = position.Width;
            this.Height = position.Height;
            this.PageNumber = position.PageNumber;
            this.ImageBlobStorageFolder = imageFolder;
            this.ImageStorageId = imageStorageId;
            this.ImageMimeType = imageMimeType;
            this.FlowActionId = flowActionId;
            this.SignRuleUserId = signRuleUserId;
            this.FontSize = position.FontSize;
        }

        /// <summary>
        /// Reverses the position constructor: the six geometry fields map one to one, so a mark
        /// built from a position model gives back the same values.
        /// </summary>
        public Api.DocumentMark.DocumentMarkPositionModel ToDocumentMarkPositionModel()
        {
            return new Api.DocumentMark.DocumentMarkPositionModel
            {
                TopLeftX = this.TopLeftX,
                TopLeftY = this.TopLeftY,
                Width = this.Width,
                Height = this.Height,
                PageNumber = this.PageNumber,
                FontSize = this.FontSize
            };
        }

        /// <summary>
        /// Id is not copied. A DTO built from an entity and converted back therefore yields an
        /// entity without that key, while every other property is carried over.
        /// </summary>
        public Entities.DocumentMark ToDocumentMark()
        {
            return new Entities.DocumentMark()
            {
                Type = this.Type,
                IsPrePositioned = this.IsPrePositioned,
                IsAutoPositioned = this.IsAutoPositioned,
                IsReadyToBeStamped = this.IsReadyToBeStamped,
                IsStampedOnCMS = this.IsStampedOnCMS,
                TopLeftX = this.TopLeftX,
                TopLeftY = this.TopLeftY,
                Width = this.Width,
                Height = this.Height,
                PageNumber = this.PageNumber,
                ImageBlobStorageFolder = this.ImageBlobStorageFolder,
                ImageStorageId = this.ImageStorageId,
                ImageMimeType = this.ImageMimeType,
                HideSignerInformation = this.HideSignerInformation,
                AlignTextOnTop = this.AlignTextOnTop,
                FlowActionId = this.FlowActionId,
                SignRuleUserId = this.SignRuleUserId,
                FontSize = this.FontSize
            };
        }

        public Guid? Id { get; set; }
        public Api.DocumentMarkType Type { get; set; }
        public bool IsPrePositioned { get; set; }
        public bool IsAutoPositioned { get; set; }
        public bool IsReadyToBeStamped { get; set; }
        public bool IsStampedOnCMS { get; set; }
        public double TopLeftX { get; set; }
        public double TopLeftY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public int? PageNumber { get; set; }
        public BlobStorageFolders? ImageBlobStorageFolder { get; set; }
        public string ImageStorageId { get; set; }
        public string ImageMimeType { get; set; }
        public bool HideSignerInformation { get; set; }
        public bool AlignTextOnTop { get; set; }
        public Guid? FlowActionId { get; set; }
        public Guid? SignRuleUserId { get; set; }
        public double? FontSize { get; set; }
    }

    /// <summary>
    /// Two marks are equal when their Type matches, e.g. Distinct over marks of types A, A and B
    /// keeps two of them. Both arguments must be non-null, since Type is read directly.
    /// </summary>
    public class DocumentMarkDtoTypeEqualityComparer : IEqualityComparer<DocumentMarkDto>
    {
        public bool Equals(DocumentMarkDto mark1, DocumentMarkDto mark2)
        {
            return mark1.Type == mark2.Type;
        }
        public int GetHashCode(DocumentMarkDto mark)
        {
            return mark.Type.GetHashCode();
        }
    }

    public class DocumentMarkDtoTypeAndPageNumberEqualityComparer : IEqualityComparer<DocumentMarkDto>
    {
        public bool Equals(DocumentMarkDto mark1, DocumentMarkDto mark2)
        {
            // PageNumber is nullable: two marks with no page are equal if their types match, while
            // a page of null and a page of 1 differ.
            return mark1.Type == mark2.Type && mark1.PageNumber == mark2.PageNumber;
        }

        public int GetHashCode(DocumentMarkDto mark)
        {
            // Combines the same two fields that Equals checks, so equal marks get equal hashes.
            return HashCode.Combine(mark.Type, mark.PageNumber);
        }
    }
}
