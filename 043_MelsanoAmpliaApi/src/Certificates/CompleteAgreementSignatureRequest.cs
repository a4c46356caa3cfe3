namespace Melsano.Amplia.Api.Certificates
{
    /// <summary>
    /// Completes a signature of a certificate agreement.
    /// </summary>
    public class CompleteAgreementSignatureRequest
    {
        /// <summary>
        /// The session handle for the agreement signature, as returned when the signature operation was started.
        /// </summary>
        public string Session { get; set; }

        /// <summary>
        /// The CMS signature over the agreement document.
        /// </summary>
        public byte[] Signature { get; set; }
    }
}
