/*
 * Request to process a template file with optional preview generation and organization, and a
 * response holding a set of field names, a preview file and a preview location. GeneratePreview is
 * nullable, so null is distinct from false.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Templates {
    public class TemplateFileProcessRequest {
        public UploadModel File { get; set; }
        public bool? GeneratePreview { get; set; }
        public Guid? OrganizationId { get; set; }
    }
    public class TemplateFileProcessResponse {
        public HashSet<string> Fields { get; set; }
        public UploadModel PreviewFile { get; set; }
        public string PreviewLocation { get; set; }
    }
}
