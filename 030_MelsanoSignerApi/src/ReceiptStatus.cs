using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Possible status of FiscalReceipts.
/// </summary>
public enum ReceiptStatus {
    /// <summary>
    /// Status returned when there is an error to return the FiscalReceipt. This error could be a failure to create a new FiscalReceipt or to issue/cancel the FiscalReceipt.
    /// </summary>
    [Code("ERROR")]
    Error = 0,
    /// <summary>
    /// Initial status of a new fiscal receipt.
    /// </summary>
    [Code("NONE")]
    None = 1,
    /// <summary>
    /// Status returned when a fiscal receipt is created but has not been issued/cancelled yet.
    /// </summary>
    [Code("CREATED")]
    Created = 2,
    /// <summary>
    /// Status returned when a invoice is issued.
    /// </summary>
    [Code("ISSUED")]
    Issued = 3,
    /// <summary>
    /// Status returned when a invoice is cancelled.
    /// </summary>
    [Code("CANCELLED")]
    Cancelled = 4,
    // Members the site uses that this version lacked (appended).
    Failed
}
