/*
 * Adds key rules to the template base: allowed key media, minimum and default key sizes, and an
 * agreement-signature flag.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Api.Templates
{
    public interface IPKTemplateBaseModel : ITemplateBaseModel, ITemplateSummary
    {
        List<KeyMedia> KeyMediaConstraints { get; }
        int? MinimumKeySize { get; }
        int DefaultKeySize { get; }
        bool RequireAgreementSignature { get; set; }
    }
}
