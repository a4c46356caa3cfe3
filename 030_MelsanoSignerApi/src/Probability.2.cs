/*
 * Four ordered probability levels, implicitly 0 to 3, serialized to JSON by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Probability
    {
        VeryLow,
        Low,
        High,
        VeryHigh
    }
}
