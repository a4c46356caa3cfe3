using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Possible statuses of an invoice in the payment gateway.
/// </summary>
public enum GatewayInvoiceStatus
{
	/// <summary>
	/// Invoice was created.
	/// </summary>
	[Code("PENDING")]
	Pending,
	/// <summary>
	/// Invoice has been fully paid.
	/// </summary>
	[Code("PAID")]
	Paid,
	/// <summary>
	/// Invoice has been cancelled. This is a final status that cannot be reverted. To revert, a new invoice must be issued.
	/// </summary>
	[Code("CANCELED")]
	Canceled,
	/// <summary>
	/// Invoice could be partially paid. Examples: the customer has paid the bank billet with an amount different from the invoice amount or the finance settlement was enabled.
	/// </summary>
	[Code("PARTIALLY_PAID")]
	PartiallyPaid,
	/// <summary>
	/// Invoice was partially or fully refunded.
	/// </summary>
	[Code("REFUNDED")]
	Refunded,
    /// <summary>
    /// Invoice has expired.
    /// </summary>
	[Code("EXPIRED")]
	Expired,
    /// <summary>
    /// Authorized by Iugu
    /// </summary>
	[Code("AUTHORIZED")]
    Authorized,
	/// <summary>
	/// Invoice is in protest.
	/// </summary>
	[Code("IN_PROTEST")]
    InProtest,
    /// <summary>
    /// Invoice has a ChargeBack.
    /// </summary>
	[Code("CHARGEBACK")]
    Chargeback,
    // Members the site uses that this version lacked (appended).
    [Melsano.DataAnnotations.Code("CDE")]
    ChargebackDemanded,
    [Melsano.DataAnnotations.Code("CDI")]
    ChargebackDispute,
    Created,
    DECLINED,
    Deleted,
    PendingRefund,
    Received,
    [Melsano.DataAnnotations.Code("RRE")]
    RefundRequested,
    Waiting
}
