namespace Melsano.Pki.Cades {
    /// <summary>
    /// The CadesPolicyMapper for the ICP-Brasil AD-RC policy.
    /// </summary>
    class IcpBrasilAdrCompletaCadesPolicyMapper : ICadesPolicyMapper {

        /// <summary>
        /// Gets the policy according to the signing certificate.
        /// </summary>
        /// <param name="signingCertificate">The signing certificate.</param>
        public CadesPolicySpec GetPolicy(PKCertificate signingCertificate) {
            // The certificate is ignored; this mapper always returns the same policy.
            return CadesPolicySpec.PkiBrazil.GetAdrCompletaV22();
        }
    }
}
