namespace Melsano.Pki.Cades {
    /// <summary>
    /// The Cades Policy Mapper for the ICP-Brasil AD-RA policy.
    /// </summary>
    class IcpBrasilAdrArquivamentoCadesPolicyMapper : ICadesPolicyMapper {

        /// <summary>
        /// Gets the policy according to the signing certificate.
        /// </summary>
        /// <param name="signingCertificate">The signing certificate.</param>
        public CadesPolicySpec GetPolicy(PKCertificate signingCertificate) {
            // The certificate is ignored; this mapper always returns the v2.3 archiving policy.
            return CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV23();
        }
    }
}
