using System;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// TOTP enrollment data that the client loads into an authenticator.
    /// </summary>
    public class GeneratedOtpClient
    {
        /// <summary>
        /// The Id of the generated Otp Client, if certificate issuing succeeds later.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The same seed is given as raw bytes and as Base32 text.
        /// </summary>
        public byte[] Seed { get; set; }
        public string SeedBase32 { get; set; }
        /// <summary>
        /// Server time, so the client can correct clock skew.
        /// </summary>
        public DateTimeOffset CurrentDate { get; set; }
        /// <summary>
        /// Length in seconds of each code window.
        /// </summary>
        public int StepSeconds { get; set; }
        /// <summary>
        /// Number of digits in each code.
        /// </summary>
        public int CodeSize { get; set; }
        public DigestAlgorithms DigestAlgorithm { get; set; }
    }
}
