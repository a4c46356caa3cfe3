/*
 * Pricing models numbered 0 to 2, serialized to JSON by member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TransactionPricingTypes
    {
        NoCharge = 0,
        Simple = 1,
        Range = 2
    }
}
