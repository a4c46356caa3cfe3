using Melsano.Pki;
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// A certificate policy extension entry, holding the policy identifier and any qualifiers
    /// attached to it.
    /// </summary>
    public class CertificatePolicyModel
    {
        /// <summary>
        /// The ObjectIdentifier of the certificate policy as a dot-separated string
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The Qualifiers of the certificate policy.
        /// </summary>
        public List<CertificatePolicyQualifierModel> Qualifiers { get; set; }
    }
}
