namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Define how the validation will be done on a certificate during a signature
    /// </summary>
    public enum CertificateValidationLevels
    {
        /// <summary>
        /// A full validation will be done, including OCSP and CRL checks. This is the safest option, but it can be slow or even fail if any of those services are not available.
        /// </summary>
        Full = 0,
        /// <summary>
        /// The only the trust chain validation will be done, and the OCSP and CRL checks will be skipped. This is faster than “Full” and it will not fail if OCSP and CRL services are not available, but it can potentially sign using invalid/revoked certificates.
        /// </summary>
        Offline = 1,
        /// <summary>
        /// No certificate validation at all: 014's signing commands then skip every side validation.
        /// </summary>
        None = 2
    }
}
