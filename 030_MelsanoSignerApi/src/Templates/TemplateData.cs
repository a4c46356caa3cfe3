/*
 * Shared template settings checked by data annotations: Name is required and at most 200
 * characters, NameTemplate is at most 200 and Description at most 1000. The remaining properties
 * set sharing, enablement, recipients, signature type, security context, folder, restriction and
 * optional PDF/A conversion with a nullable PdfAProfile.
 */
using Melsano.Signer.Api.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Templates {
    public class TemplateData {

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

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
        public bool ConvertToPdfA { get; set; }
        public PdfAProfile? PdfAProfile { get; set; }
    }
}
