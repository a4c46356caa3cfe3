namespace Melsano.Pki.Cades {
    /// <summary>
    /// The CadesPolicyMapper for the ICP-Brasil AD-RT policy.
    /// </summary>
    class IcpBrasilAdrTempoCadesPolicyMapper : ICadesPolicyMapper {

        /// <summary>
        /// Gets the policy according to the signing certificate.
        /// </summary>
        /// <param name="signingCertificate">The signing certificate.</param>
        public CadesPolicySpec GetPolicy(PKCertificate signingCertificate) {
            // The certificate is ignored; this mapper always returns the same time-reference
            // policy.
            return CadesPolicySpec.PkiBrazil.GetAdrTempoV22();
        }
    }
}
