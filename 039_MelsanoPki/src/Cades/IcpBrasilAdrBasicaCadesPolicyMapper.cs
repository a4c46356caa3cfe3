namespace Melsano.Pki.Cades {

    /// <summary>
    /// The Cades Policy Mapper for the chosen ICP-Brasil AD-RB policy.
    /// </summary>
    class IcpBrasilAdrBasicaCadesPolicyMapper : ICadesPolicyMapper {

        /// <summary>
        /// Whether to use v2.3.
        /// </summary>
        bool useV23;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="useV23">Whether to use v2.3.</param>
        public IcpBrasilAdrBasicaCadesPolicyMapper(bool useV23) {
            // This flag is passed straight to GetAdrBasicaV22, which picks the version.
            this.useV23 = useV23;
        }

        /// <summary>
        /// Gets the policy according to the signing certificate.
        /// </summary>
        /// <param name="signingCertificate">The signing certificate.</param>
        public CadesPolicySpec GetPolicy(PKCertificate signingCertificate) {
            // The certificate is ignored; only the flag given to the constructor affects the
            // result.
            return CadesPolicySpec.PkiBrazil.GetAdrBasicaV22(useV23);
        }
    }
}
