/*
 * Template read models. TemplateListModel holds summary data such as sharing, file type, preview
 * location, usage count and timestamps. TemplateModel extends it with the name template, fields,
 * recipients and signature settings. TemplateModel repeats several TemplateData properties instead
 * of inheriting TemplateData, so a property added to TemplateData does not appear here.
 */
using Melsano.Signer.Api.Attributes;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Templates {
    public class TemplateListModel {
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

    public class TemplateModel : TemplateListModel {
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
