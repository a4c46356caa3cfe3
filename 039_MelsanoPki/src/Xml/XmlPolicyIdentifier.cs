namespace Melsano.Pki.Xml
{
    /// <summary>
    /// GetPolicy reads SigPolicyId, and a null or empty value makes the signature unacceptable.
    /// </summary>
    public class XmlPolicyIdentifier
    {
        public string SigPolicyId { get; set; }

        public DigestAlgorithmAndValue SigPolicyHash { get; set; }

        public string SigPolicyUri { get; set; }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public XmlPolicyIdentifier()
        {
        }
    }
}
