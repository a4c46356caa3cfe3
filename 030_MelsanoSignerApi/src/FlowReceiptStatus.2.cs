/*
 * Receipt states for a flow, numbered explicitly 0 to 4, each paired with an uppercase Code
 * string.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum FlowReceiptStatus
    {
        [Code("ISSUED")] Issued = 0,
        [Code("ISSUE_FAIL")] IssueFailed = 1,
        [Code("CANCELLED")] Cancelled = 2,
        [Code("CANCEL_FAIL")] CancelFailed = 3,
        [Code("PROCESSING")] Processing = 4
    }
}
