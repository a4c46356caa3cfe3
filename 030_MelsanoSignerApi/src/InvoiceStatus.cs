using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Invoice status.
/// </summary>
public enum InvoiceStatus {
    /// <summary>
    /// Invoice is still opened. This is the initial status of a newly created invoice.
    /// </summary>
	[Code("OPEN")]
	Open,
	/// <summary>
	/// Invoice is not accepting more payments and new payments are not allowed. This is a final status that cannot be reverted.
	/// To revert, a new invoice must be issued.
	/// </summary>
	[Code("CLOSED")]
	Closed,
	/// <summary>
	/// Invoice is fully paid.
	/// </summary>
	[Code("PAID")]
	Paid,
	// Members the site uses that this version lacked (appended).
	Draft,
	[Melsano.DataAnnotations.Code("FIN")]
	Finished,
	Opened,
	[Melsano.DataAnnotations.Code("OVE")]
	Overdue,
	[Melsano.DataAnnotations.Code("PEN")]
	Pending
}
