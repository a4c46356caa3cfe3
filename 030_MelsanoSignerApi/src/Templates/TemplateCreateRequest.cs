/*
 * Create payload made of TemplateData plus the file, the preview file, the file type and field
 * definitions typed as TemplateFieldData, which has no Id.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Templates {
    public class TemplateCreateRequest : TemplateData {
        public UploadModel File { get; set; }
        public UploadModel PreviewFile { get; set; }
        public TemplateFileTypes FileType { get; set; }
        public List<TemplateFieldData> Fields { get; set; }
    }
}
