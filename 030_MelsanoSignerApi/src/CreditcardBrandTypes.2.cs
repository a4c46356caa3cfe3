/*
 * Lists credit card brands; StringEnumConverter writes them to JSON as strings rather than
 * numbers.
 */
using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.Signer.Api
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CreditcardBrandTypes
    {
        [Code("VISA")]
        Visa,
        /// <summary>
        /// EnumMember makes this serialize as "MASTER", and AmericanExpress as "AMEX"; the other
        /// brands use their member names.
        /// </summary>
        [Code("MASTERCARD")]
        [EnumMember(Value = "MASTER")]
        Mastercard,
        [Code("ELO")]
        Elo,
        [Code("DINERS")]
        Diners,
        /// <summary>
        /// American Express
        /// </summary>
        [Code("AMEX")]
        [EnumMember(Value = "AMEX")]
        AmericanExpress
    }
}
