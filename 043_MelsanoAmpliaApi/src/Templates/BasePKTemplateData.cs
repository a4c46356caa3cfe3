/*
 * Adds key settings to template input: allowed key media, an optional minimum key size, a default
 * size and an agreement-signature flag.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Api.Templates
{
    public abstract class BasePKTemplateData : BaseTemplateData
    {
        public List<KeyMedia> KeyMediaConstraints { get; set; }

        public int? MinimumKeySize { get; set; }

        public int DefaultKeySize { get; set; }

        public bool RequireAgreementSignature { get; set; }
    }
}
