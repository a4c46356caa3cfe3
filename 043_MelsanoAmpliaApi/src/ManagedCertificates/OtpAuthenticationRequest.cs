using Melsano.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// Validation requires a Pin or a Puk in addition to the OTP value.
    /// </summary>
    [AtLeastOneProperty(new string[] { nameof(Pin), nameof(Puk) })]
    public class OtpAuthenticationRequest
    {
        // RequiredNonDefault rejects Guid.Empty, which a plain Required check would let through
        // for a struct.
        [RequiredNonDefault]
        public Guid OtpClientId { get; set; }

        // The current one-time code from the enrolled client.
        [Required]
        public string OtpValue { get; set; }

        /// <summary>
        /// Obligatory when Puk is null.
        /// </summary>
        public string Pin { get; set; }

        /// <summary>
        /// Obligatory when Pin is null and Managed Certificate has PUK.
        /// </summary>
        public string Puk { get; set; }

        /// <summary>
        /// Time to live for the session. Defaults to 2 hours. If anything greater than that is sent,
        /// it will be limited to it.
        /// </summary>
        public TimeSpan? ProposedSessionLifetime { get; set; }
    }
}
