using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Sent as member names in JSON; renaming a member changes payloads.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ChargeTypes
    {
        [Code("BGP")]
        BillingPlan,

        [Code("ADC")]
        AdditionalCharge,
        // Members the site uses that this version lacked (appended).
        AdditionalCharges,
        ChargingFeature,
        InvoiceAdditional,
        Plan
    }
}
