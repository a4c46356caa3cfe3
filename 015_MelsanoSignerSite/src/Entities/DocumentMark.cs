/*
 * Places a mark on a document: its type, where it goes, and an optional image. Enum properties are
 * not mapped; instead, string code properties translate them through EnumEncoding, so the database
 * holds short codes. The box is given as a top-left point plus width and height as doubles, with
 * an optional page number and font size. Flags record whether the position was preset or computed
 * and whether the mark is ready to stamp or already stamped. A mark can optionally link to a flow
 * action or a sign rule user.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Engine;
using Melsano.Signer.Site.Classes;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Melsano.Signer.Site.Entities
{
    public class DocumentMark
    {
        public Guid Id { get; set; }
        [NotMapped]
        public DocumentMarkType Type { get; set; }

        [Required, MaxLength(15)]
        public string TypeCode
        {
            // Reading encodes the current Type, and writing decodes and replaces it, so Type and
            // TypeCode always describe the same value.
            get { return EnumEncoding.GetCode(Type); }
            set { Type = EnumEncoding.GetValue<DocumentMarkType>(value); }
        }

        public bool IsPrePositioned { get; set; }
        public bool IsAutoPositioned { get; set; }
        public bool IsReadyToBeStamped { get; set; }

        public bool IsStampedOnCMS { get; set; }

        public double TopLeftX { get; set; }
        public double TopLeftY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public int? PageNumber { get; set; }
        public double? FontSize { get; set; }

        [NotMapped]
        public BlobStorageFolders? ImageBlobStorageFolder { get; set; }

        [MaxLength(15)]
        public string ImageBlobStorageFolderCode
        {
            get
            {
                // A missing image folder is stored as a null column and read back as null, not as
                // a default enum value.
                if (ImageBlobStorageFolder == null) return null;
                return EnumEncoding.GetCode(ImageBlobStorageFolder.Value);
            }
            set
            {
                if (value != null) ImageBlobStorageFolder = EnumEncoding.GetValue<BlobStorageFolders>(value);
                else ImageBlobStorageFolder = null;
            }
        }
        [MaxLength(200)]
        public string ImageStorageId { get; set; }

        [MaxLength(255)]
        public string ImageMimeType { get; set; }
        public bool HideSignerInformation { get; set; }
        public bool AlignTextOnTop { get; set; }


        public Guid DocumentId { get; set; }
        public Document Document { get; set; }

        public Guid? FlowActionId { get; set; }
        public FlowAction FlowAction { get; set; }

        public Guid? SignRuleUserId { get; set; }
        public SignRuleUser SignRuleUser { get; set; }
    }
}
