using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Transactions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Templates
{
    /// <summary>
    /// Creation request: adds the file, an optional preview and field definitions. Fields use
    /// TemplateFieldData, which has no Id.
    /// </summary>
    public class TemplateCreateRequest : TemplateData
    {
        public UploadModel File { get; set; }

        public UploadModel PreviewFile { get; set; }
        public TemplateFileTypes FileType { get; set; }
        public List<TemplateFieldData> Fields { get; set; }
    }

    /// <summary>
    /// Update request: there is no file, and fields are TemplateFieldModel, whose nullable Id lets
    /// one list hold both existing and new fields.
    /// </summary>
    public class TemplateUpdateRequest : TemplateData
    {
        public List<TemplateFieldModel> Fields { get; set; }
    }

    public class TemplateData
    {
        /// <summary>
        /// Required and MaxLength together: null, empty or whitespace-only names fail, as do names
        /// over 200 characters.
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        /// <summary>
        /// MaxLength skips null, so leaving NameTemplate out passes validation.
        /// </summary>
        [MaxLength(200)]
        public string NameTemplate { get; set; }

        [MaxLength(1000)]
        public string Description { get; set; }

        public bool ShareLinkEnabled { get; set; }

        public bool IsEnabled { get; set; }

        [SwaggerExclude]
        public Guid? OrganizationId { get; set; }

        public List<TemplateRecipientModel> Recipients { get; set; }

        public SignatureTypes SignatureType { get; set; }
        public Guid? SecurityContextId { get; set; }
        public Guid? FolderId { get; set; }
        public bool IsRestricted { get; set; }
        /// <summary>
        /// Indicates if the generated PDF should be converted to PDF/A. Default is false.
        /// </summary>
        public bool ConvertToPdfA { get; set; }

        /// <summary>
        /// The PDF/A profile to be used when converting to PDF/A.
        /// </summary>
        public PdfAProfile? PdfAProfile { get; set; } = null;
    }

    /// <summary>
    /// Model for representing a template field data
    /// </summary>
    public class TemplateFieldData
    {
        /// <summary>
        /// Capped at 100 characters and required, so empty or whitespace-only names fail.
        /// </summary>
        [MaxLength(100)]
        [Required]
        public string Name { get; set; }

        [MaxLength(500)]
        public string Description { get; set; }

        /// <summary>
        /// Required, with no length cap.
        /// </summary>
        [Required]
        public string Key { get; set; }

        public TemplateFieldTypes Type { get; set; }

        /// <summary>
        /// Plain int that defaults to 0; nothing in this model enforces distinct values.
        /// </summary>
        public int Order { get; set; }

        public bool IsRequired { get; set; }

        public bool IsTemplateDefined { get; set; }

        /// <summary>
        /// A HashSet, so duplicates in the JSON array collapse into one. The default comparer is
        /// case-sensitive, so "Yes" and "yes" are both kept.
        /// </summary>
        public HashSet<string> AllowedValues { get; set; }

        /// <summary>
        /// The value considered true for a checkbox field.
        /// </summary>
        public string PositiveValue { get; set; }

        /// <summary>
        /// The value considered false for a checkbox field.
        /// </summary>
        public string NegativeValue { get; set; }
    }

    /// <summary>
    /// Model for representing a template field with additional data
    /// </summary>
    public class TemplateFieldModel : TemplateFieldData
    {
        public Guid? Id { get; set; }
    }

    /// <summary>
    /// Model for representing a template file process request
    /// </summary>
    public class TemplateFileProcessRequest
    {
        /// <summary>
        /// Base64 encoded file with an extension equal to allowed
        /// </summary>
        public UploadModel File { get; set; }

        /// <summary>
        /// Wether should generate preview for the file
        /// </summary>
        public bool? GeneratePreview { get; set; }

        /// <summary>
        /// Organization id
        /// </summary>
        public Guid? OrganizationId { get; set; }
    }

    /// <summary>
    /// Fields is a HashSet, so each field name appears at most once.
    /// </summary>
    public class TemplateFileProcessResponse
    {
        public HashSet<string> Fields { get; set; }
        public UploadModel PreviewFile { get; set; }
        public string PreviewLocation { get; set; }
    }

    public class TemplateListModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsEnabled { get; set; }
        public Guid? ShareKey { get; set; }
        public bool ShareLinkEnabled { get; set; }
        public TemplateFileTypes FileType { get; set; }
        public string ContentType { get; set; }
        public string PreviewLocation { get; set; }
        public int TotalCreated { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public DateTimeOffset UpdateDate { get; set; }

        [SwaggerExclude]
        public bool CanDelete { get; set; }
    }

    /// <summary>
    /// Full template view. OrganizationId is a non-nullable Guid here but nullable in TemplateData.
    /// </summary>
    public class TemplateModel : TemplateListModel
    {
        public string NameTemplate { get; set; }

        [SwaggerExclude]
        public Guid OrganizationId { get; set; }

        public List<TemplateFieldModel> Fields { get; set; }
        public List<TemplateRecipientModel> Recipients { get; set; }
        public SignatureTypes SignatureType { get; set; }
        public Guid? SecurityContextId { get; set; }
        public Guid? FolderId { get; set; }
        public bool IsRestricted { get; set; }
        public bool ConvertToPdfA { get; set; }
        public PdfAProfile? PdfAProfile { get; set; }
    }
}
