using Melsano.Pki.Cades;

namespace Melsano.Pki.Pades
{
    /// <summary>
    /// Represents the options for producing a PAdES signature.
    /// </summary>
    public partial class SignerSpecs
    {
        /// <summary>
        /// CMS SignatureValue timestamp specification.
        /// </summary>
        private CadesPolicySpec _CmsSignatureTimestampPolicy;

        /// <summary>
        /// Gets or sets the specification of a timestamp to be included in the CMS SignatureValue field (signature timestamp).
        /// <para>
        /// This field is used to specify a binding TSA policy, including all parameters that must be met by the issuer TSP,
        /// the TSA certificate, etc.
        /// </para>
        /// <para>
        /// Be aware that, if enabled, extra time will be spent during signing.
        /// </para>
        /// </summary>
        public CadesPolicySpec CmsSignatureTimestampPolicy
        {
            get { return _CmsSignatureTimestampPolicy; }
            set
            {
                // The value is kept as given; null is stored unchanged.
                _CmsSignatureTimestampPolicy = value;
            }
        }
    }
}
