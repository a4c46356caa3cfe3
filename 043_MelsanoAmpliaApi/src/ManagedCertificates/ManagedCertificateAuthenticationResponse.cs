using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// Result of a PIN, PUK or OTP login for a managed certificate.
    /// </summary>
    public class ManagedCertificateAuthenticationResponse
    {
        /// <summary>
        /// When false, Failure and LockState explain the reason.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// The time-to-live for the session, which should be assumed valid by the client until the expiration date is reached.
        /// Present when Success == true.
        /// </summary>
        public TimeSpan? SessionLifetime { get; set; }

        /// <summary>
        /// Set only when Success is false.
        /// </summary>
        public ManagedCertificateAuthenticationFailures? Failure { get; set; }

        /// <summary>
        /// The account's lock state. In the case of failure, details are included regarding failed attempts and remaining ones.
        /// </summary>
        public AuthenticationLockStateModel LockState { get; set; }
    }
}
