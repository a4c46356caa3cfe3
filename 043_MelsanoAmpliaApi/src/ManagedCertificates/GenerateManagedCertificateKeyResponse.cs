namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// Result of key generation; GeneratedPuk is null when the caller supplied a Puk.
    /// </summary>
    public class GenerateManagedCertificateKeyResponse
    {
        /// <summary>
        /// OTP enrollment for the new key, returned only in this response.
        /// </summary>
        public GeneratedOtpClient GeneratedOtpClient { get; set; }

        /// <summary>
        /// Present only when the "issue with agreement" option is active for the active subscription.
        /// </summary>
        public DocumentUrlAndType Agreement { get; set; }

        /// <summary>
        /// The automatically generated PUK. It will be returned when client asks Amplia to generate a new PUK when
        /// the generate key operation (TOTP) is executed.
        /// </summary>
        public string GeneratedPuk { get; set; }
    }

    /// <summary>
    /// Second version: the agreement is returned inline as document content instead of a URL.
    /// </summary>
    public class GenerateManagedCertificateKeyResponse2
    {
        /// <summary>
        /// OTP enrollment for the new key, returned only in this response.
        /// </summary>
        public GeneratedOtpClient GeneratedOtpClient { get; set; }

        /// <summary>
        /// The agreement the user must sign to have the key generated. Only present if the subscription has a signing agreement,
        /// otherwise null.
        /// </summary>
        public DocumentContentAndType Agreement { get; set; }

        /// <summary>
        /// The automatically generated PUK. It will be returned when client asks Amplia to generate a new PUK when
        /// the generate key operation (TOTP) is executed.
        /// </summary>
        public string GeneratedPuk { get; set; }
    }
}
