using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Serialized by member name through StringEnumConverter; NoCharge is zero and the default.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TransactionPricingTypes
    {
        NoCharge,
        Simple,
        Range,
        // Members the site uses that this version lacked (appended).
        Fixed,
        FixedPrice,
        Free,
        PerRangePrice,
        Variable
    }
}
