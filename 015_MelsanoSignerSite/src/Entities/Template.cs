/*
 * Maps a document template to storage. Enum properties are marked NotMapped and persisted through
 * paired string Code properties, which encode and decode them with EnumEncoding. Date offsets are
 * persisted as UTC DateTime columns. The field list and the unmapped recipient list are exposed
 * through computed views that are rebuilt on every read and return null while their source is
 * null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Templates;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities
{
    public class Template
    {
        public Guid Id { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        [MaxLength(200)]
        public string NameTemplate { get; set; }

        [MaxLength(1000)]
        public string Description { get; set; }

        public bool IsEnabled { get; set; }

        public bool ShareLinkEnabled { get; set; } = false;

        public Guid? ShareKey { get; set; }

        public Guid StorageId { get; set; }

        public Guid? StoragePreviewId { get; set; }

        public int TotalCreated { get; set; } = 0;

        [NotMapped]
        public TemplateFileTypes FileType { get; set; }

        /// <summary>
        /// This is the persisted form of FileType: reading it encodes the enum, and assigning a
        /// column value decodes it back, so the two always stay in step. The code must fit in 6
        /// characters.
        /// </summary>
        [Required]
        [MaxLength(6)]
        public string FileTypeCode
        {
            get => EnumEncoding.GetCode(FileType);
            set => this.FileType = EnumEncoding.GetValue<TemplateFileTypes>(value);
        }

        [NotMapped]
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Setting ignores the DateTime's Kind and fixes a zero offset, so the stored value is read
        /// as UTC. Example: a CreationDate of 12:00+02:00 is stored as 10:00 and comes back as
        /// 10:00+00:00, which is the same instant with the offset lost.
        /// </summary>
        public DateTime CreationDateUtc
        {
            get => CreationDate.UtcDateTime;
            set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
        }

        [NotMapped]
        public DateTimeOffset UpdateDate { get; set; }

        /// <summary>
        /// Uses the same UTC round trip as CreationDateUtc.
        /// </summary>
        public DateTime UpdateDateUtc
        {
            get => UpdateDate.UtcDateTime;
            set => UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
        }

        public Guid SubscriptionId { get; set; }
        public Subscription Subscription { get; set; }

        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(SubscriptionId);

        public Guid? FolderId { get; set; }
        public Folder Folder { get; set; }

        public List<TemplateField> TemplateFields { get; set; }

        [NotMapped]
        public Dictionary<string, TemplateField> FieldsDictionary => TemplateFields?.ToSafeDictionary(f => f.Key);

        [NotMapped]
        public HashSet<string> TemplateDefinedKeys
        {
            // Holds the keys of fields flagged IsTemplateDefined. Returns null when TemplateFields
            // was not loaded.
            get => TemplateFields?.Where(f => f.IsTemplateDefined).Select(f => f.Key).ToHashSet();
        }

        /// <summary>
        /// Sorted ascending by Order. OrderBy is stable, so fields with equal Order keep their list
        /// order.
        /// </summary>
        [NotMapped]
        public List<TemplateField> OrderedFields => TemplateFields?.OrderBy(f => f.Order).ToList();

        public string TemplateRecipientsJsonStorageId { get; set; }

        /// <summary>
        /// Not mapped, so loading the entity leaves it null until it is assigned. The three
        /// filtered views below then return null too.
        /// </summary>
        [NotMapped]
        public List<TemplateRecipientModel> TemplateRecipients { get; set; }

        [NotMapped]
        public List<TemplateRecipientModel> TemplateRecipientsDefinedByKeys =>
            TemplateRecipients?.FindAll(r =>
                r.RecipientType is TemplateRecipientTypes.DefinedByKey);

        [NotMapped]
        public List<TemplateRecipientModel> TemplatePredefinedRecipients =>
            TemplateRecipients?.FindAll(r =>
                r.RecipientType is TemplateRecipientTypes.Listed);

        [NotMapped]
        public List<TemplateRecipientModel> TemplatePostdefinedRecipients =>
            TemplateRecipients?.FindAll(r =>
                r.RecipientType is TemplateRecipientTypes.NotListedExternal);

        public bool IsDeleted { get; set; } = false;

        [NotMapped]
        public SignatureTypes SignatureType { get; set; }

        [Required]
        [MaxLength(4)]
        public string SignatureTypeCode
        {
            get => EnumEncoding.GetCode(SignatureType);
            set => SignatureType = EnumEncoding.GetValue<SignatureTypes>(value);
        }

        public Guid? SecurityContextId { get; set; }
        public SecurityContext SecurityContext { get; set; }

        /// <summary>
        /// A flag indicating whether the template is a restricted template.
        /// A restricted template allows only users with specific permissions to sign documents generated from it.
        /// </summary>
        public bool IsRestricted { get; set; }

        /// <summary>
        /// A flag indicating whether documents generated from the template should be converted to PDF/A format before signing.
        /// Only affects documents using the pdf file templates.
        /// </summary>
        public bool ConvertToPdfA { get; set; }

        [NotMapped]
        public PdfAProfile? PdfAProfile { get; set; }

        [MaxLength(2)]
        public string PdfAProfileCode
        {
            // A null profile stores a null code, and a null code reads back as no profile, so the
            // column is optional. The code is at most 2 characters.
            get => PdfAProfile != null ? EnumEncoding.GetCode(PdfAProfile.Value) : null;
            set => this.PdfAProfile = value == null ? null : EnumEncoding.GetValue<PdfAProfile>(value);
        }

        public Guid? CreatedById { get; set; }
        public Agent CreatedBy { get; set; }
    }
}
