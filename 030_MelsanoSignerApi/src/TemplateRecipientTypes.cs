using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Codes are four letters; PostdefinedInformation is zero and thus the default value.
    /// </summary>
    public enum TemplateRecipientTypes
    {
        [Code("POST")]
        PostdefinedInformation,

        [Code("PRED")]
        PredefinedInformation,

        [Code("FILD")]
        DefinedByFields
    }
}
