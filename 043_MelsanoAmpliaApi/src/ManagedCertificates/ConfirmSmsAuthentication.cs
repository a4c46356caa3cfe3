using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// Code the user received by SMS.
    /// </summary>
    public class ConfirmSmsAuthenticationRequest
    {
        /// <summary>
        /// The code is required.
        /// </summary>
        [Required]
        public string Code { get; set; }
    }

    /// <summary>
    /// Failure and LockState explain why Success is false.
    /// </summary>
    public class ConfirmSmsAuthenticationResponse
    {
        /// <summary>
        /// When false, Failure holds the reason.
        /// </summary>
        public bool Success { get; set; }
        public ConfirmSmsAuthenticationFailures? Failure { get; set; }

        /// <summary>
        /// The account's lock state. In the case of failure, details are included regarding failed attempts and remaining ones.
        /// </summary>
        public AuthenticationLockStateModel LockState { get; set; }
    }
}
