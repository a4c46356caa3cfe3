namespace Melsano.Pki.Cades {
    /// <summary>
    /// A CadesPolicyMapper that uses a static CadesPolicySpec.
    /// </summary>
    internal class CadesStaticPolicyMapper : ICadesPolicyMapper, ICadesPolicyMapperBySignerInfo {

        /// <summary>
        /// The static policy.
        /// </summary>
        CadesPolicySpec policy;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="policy">The underlying policy.</param>
        public CadesStaticPolicyMapper(CadesPolicySpec policy) {
            // The same policy object is handed to every caller and is not copied.
            this.policy = policy;
        }

        /// <summary>
        /// Gets the policy according to the signing certificate.
        /// </summary>
        /// <param name="signingCertificate">The signing certificate.</param>
        public CadesPolicySpec GetPolicy(PKCertificate signingCertificate) {
            // The certificate is ignored; every signer gets the one fixed policy.
            return policy;
        }

        /// <summary>
        /// Gets the policy according to a signer.
        /// </summary>
        /// <param name="signerInfo">The signer.</param>
        public CadesPolicySpec GetPolicy(CadesSignerInfo signerInfo) {
            // The signer is ignored as well, which lets this mapper serve both mapper interfaces.
            return policy;
        }
    }
}
