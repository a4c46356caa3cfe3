/*
 * Mirrors BasePKTemplateData's key settings, layered on TemplateBaseModel's summary fields and
 * policies.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Api.Templates
{
    public abstract class PKTemplateBaseModel : TemplateBaseModel
    {
        public List<KeyMedia> KeyMediaConstraints { get; set; }

        public int? MinimumKeySize { get; set; }

        public int DefaultKeySize { get; set; }

        public bool RequireAgreementSignature { get; set; }
    }
}
