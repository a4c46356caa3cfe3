/*
 * Payment methods numbered 0 to 2 with Code strings; JSON writes member names such as Creditcard,
 * not codes like CREDIT_CARD.
 */
using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PaymentMethodTypes
    {
        [Code("BANK_SLIP")] BankSlip = 0,
        [Code("CREDIT_CARD")] Creditcard = 1,
        [Code("PIX")] Pix = 2
    }
}
