using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Values follow declaration order from 0, so inserting a member shifts every later number. Each
/// member also carries a four-letter code.
/// </summary>
public enum PaymentGatewayOperationTypes
{
	/// <summary>
	/// Invoice creation
	/// </summary>
	[Code("INVC")]
	InvoiceCreation,
	/// <summary>
	/// Credit card charged
	/// </summary>
	[Code("CHRG")]
	CreditcardCharge,
	/// <summary>
	/// Payment confirmed by the PaymentGateway
	/// </summary>
	[Code("PAYC")]
	PaymentConfirmation,
	/// <summary>
	/// Invoice cancellation request
	/// </summary>
	[Code("INVX")]
	InvoiceCancellation,
	/// <summary>
	/// Refund request
	/// </summary>
	[Code("RFND")]
	Refund,
	/// <summary>
	/// Invoice fetch info
	/// </summary>
	[Code("FTCH")]
	InvoiceFetch,
	/// <summary>
	/// Settings change for client
	/// </summary>
	[Code("STNG")]
	SettingsChange,
	// Members the site uses that this version lacked (appended).
	[Melsano.DataAnnotations.Code("CIN")]
	CancelInvoice,
	[Melsano.DataAnnotations.Code("CHA")]
	Charge,
	[Melsano.DataAnnotations.Code("CHR")]
	ChargeInvoice,
	[Melsano.DataAnnotations.Code("CRT")]
	CreateInvoice,
	[Melsano.DataAnnotations.Code("FIN")]
	FetchInvoice
}
