/*
 * Update payload made of TemplateData plus fields typed as TemplateFieldModel, each with an
 * optional Id.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Templates {
    public class TemplateUpdateRequest : TemplateData {
        public List<TemplateFieldModel> Fields { get; set; }
    }
}
