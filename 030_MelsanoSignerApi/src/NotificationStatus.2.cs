/*
 * Notification delivery states implicitly numbered 0 (Pending) to 4 (Failed), each with a
 * three-letter Code.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum NotificationStatus
    {
        [Code("PND")] Pending,
        [Code("SNT")] Sent,
        [Code("BLK")] Blocked,
        [Code("DIS")] Disabled,
        [Code("FAI")] Failed
    }
}
