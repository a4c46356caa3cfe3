using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Melsano.Signer.Api;

/// <summary>
/// Payment method available to an invoice.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum PaymentMethodTypes {
	/// <summary>
	/// Payment method that only allows the entity to pay by invoice. This payment method is available for approver-only participants from companies.
	/// </summary>
	[Code("BANK_SLIP")]
	BankSlip,
	/// <summary>
	/// Payment method that only allows the entity to pay by credit card. This payment method is available for signers.
	/// </summary>
	[Code("CREDIT_CARD")]
	Creditcard,
    /// <summary>
    /// Payment method that allows payment by pix. This payment method is available for signers and approver-only participants from companies.
    /// </summary>
    [Code("PIX")]
    Pix,
    // Members the site uses that this version lacked (appended).
    /// <summary>Another name of Creditcard (the Iugu converter's card payments).</summary>
    [Code("CREDIT_CARD")]
    CreditCard = Creditcard,
}
