/*
 * Pricing types written to JSON as names by StringEnumConverter. Alias names share values, so Free
 * equals NoCharge (0) and Variable equals Range (2).
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TransactionPricingTypes
    {
        NoCharge,
        Simple,
        Range,
        // Other names the site uses for these members.
        Fixed = Simple,
        FixedPrice = Simple,
        Free = NoCharge,
        PerRangePrice = Range,
        Variable = Range
    }
}
