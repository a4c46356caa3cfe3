/*
 * Entity for a mark placed on a document page, storing its rectangle, page, flags, optional image
 * location and links to the document, a flow action or a sign-rule user. Enum values are kept in
 * unmapped properties and persisted through short string codes produced by EnumEncoding.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities
{

    public class DocumentMark
    {
        public Guid Id { get; set; }

        [NotMapped]
        public DocumentMarkType Type { get; set; }

        /// <summary>
        /// Reading encodes the current Type and writing decodes the code back into Type, so the
        /// column and the enum always reflect each other.
        /// </summary>
        [Required]
        [MaxLength(15)]
        public string TypeCode
        {
            get => EnumEncoding.GetCode(Type);
            set => Type = EnumEncoding.GetValue<DocumentMarkType>(value);
        }

        public bool IsPrePositioned { get; set; }

        public bool IsReadyToBeStamped { get; set; }

        public bool IsStampedOnCMS { get; set; }


        public double TopLeftX { get; set; }

        public double TopLeftY { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public int? PageNumber { get; set; }

        [NotMapped]
        public BlobStorageFolders? ImageBlobStorageFolder { get; set; }

        /// <summary>
        /// A null folder round-trips as a null code, while any non-null code must decode into a
        /// BlobStorageFolders value.
        /// </summary>
        [MaxLength(15)]
        public string? ImageBlobStorageFolderCode
        {
            get => ImageBlobStorageFolder == null ? null : EnumEncoding.GetCode(ImageBlobStorageFolder.Value);
            set => ImageBlobStorageFolder = value == null ? null : EnumEncoding.GetValue<BlobStorageFolders>(value);
        }

        [MaxLength(200)]
        public string? ImageStorageId { get; set; }

        [MaxLength(255)]
        public string? ImageMimeType { get; set; }

        public bool HideSignerInformation { get; set; }

        public bool AlignTextOnTop { get; set; }

        public Guid DocumentId { get; set; }

        public Document Document { get; set; }

        public Guid? FlowActionId { get; set; }

        public FlowAction FlowAction { get; set; }



        public Guid? SignRuleUserId { get; set; }

        public SignRuleUser SignRuleUser { get; set; }

        public double? FontSize { get; set; }

    }

}
