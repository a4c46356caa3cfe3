using Melsano.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Brands of a credit card.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CreditcardBrandTypes
    {
        /// <summary>
        /// Visa brand.
        /// </summary>
        [Code("VISA")]
        Visa = 0,

        /// <summary>
        /// Mastercard brand.
        /// </summary>
        [Code("MASTERCARD")]
        [EnumMember(Value = "MASTER")]
        Mastercard,

        /// <summary>
        /// Elo brand.
        /// </summary>
        [Code("ELO")]
        Elo,

        /// <summary>
        /// Diners brand.
        /// </summary>
        [Code("DINERS")]
        Diners,

        /// <summary>
        /// AmericanExpress brand.
        /// </summary>
        [Code("AMEX")]
        [EnumMember(Value = "AMEX")]
        AmericanExpress,
        // Members the site uses that this version lacked (appended).
        Amex,
        Master
    }
}
