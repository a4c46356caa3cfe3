/*
 * Handle to a cloud signature session: its id, its key, a UTC expiry and a duration in minutes.
 */
using System;

namespace Melsano.Signer.Api.Signature {
    public class CloudSignatureSessionHandleModel {
        public string SessionId { get; set; }
        public string Key { get; set; }
        public DateTime ExpiresAtUtc { get; set; }
        public int DurationMinutes { get; set; }
    }
}
