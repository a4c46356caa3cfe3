/*
 * Template recipient types with three base members, numbered 0 to 2. The alias names share both
 * the value and the code of a base member. For example, DefinedByKey equals DefinedByFields (2,
 * FILD), so parsing either name gives the same value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum TemplateRecipientTypes
    {
        [Code("POST")]
        PostdefinedInformation,

        [Code("PRED")]
        PredefinedInformation,

        [Code("FILD")]
        DefinedByFields,

        // Names the site's newer code uses for the same recipient types.
        [Code("FILD")]
        DefinedByKey = DefinedByFields,
        [Code("PRED")]
        Listed = PredefinedInformation,
        [Code("PRED")]
        PreDefined = PredefinedInformation,
        [Code("POST")]
        NotListedExternal = PostdefinedInformation,
        [Code("POST")]
        PostDefinedByUser = PostdefinedInformation
    }
}
