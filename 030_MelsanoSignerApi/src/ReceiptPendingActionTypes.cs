using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Pending action types for a fiscal receipt.
/// </summary>
public enum ReceiptPendingActionTypes {
    /// <summary>
    /// Issue action for the fiscal receipt.
    /// </summary>
    [Code("ISSUE")]
    Issue = 0,
    /// <summary>
    /// Cancel action for the fiscal receipt.
    /// </summary>
    [Code("CANCEL")]
    Cancel = 1,
    // Members the site uses that this version lacked (appended).
    [Melsano.DataAnnotations.Code("WST")]
    WaitingStatus
}
