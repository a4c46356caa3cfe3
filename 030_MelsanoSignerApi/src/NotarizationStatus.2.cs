/*
 * Notarization states numbered from 1 with short Code strings; JSON carries the member name, such
 * as Pending, rather than the Code.
 */
using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum NotarizationStatus
    {
        [Code("PEN")]
        Pending = 1,

        [Code("NOT")]
        Notarized = 2,

        [Code("REJ")]
        Rejected = 3
    }
}
