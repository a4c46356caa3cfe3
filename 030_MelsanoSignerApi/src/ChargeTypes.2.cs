using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// What are the charge types kind of charges?
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ChargeTypes
    {
        /// <summary>
        /// Charges derived from the customer's Billing Plan.
        /// </summary>
        [Code("BGP")]
        BillingPlan,
        /// <summary>
        /// Ad-hoc charges that add-on to the main Billing Plan.
        /// </summary>
        [Code("ADC")]
        AdditionalCharge
    }
}
