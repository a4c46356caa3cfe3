using System.Collections.Generic;
using System.Linq;

namespace Melsano.BStamper.Api
{
    /// <summary>
    /// Timestamp signature with its hash, certificate chain and revocation data, plus the audit
    /// fields it inherits.
    /// </summary>
    public class Signature : AuditInfoModel
    {
        /// <summary>
        /// Encapsulated Hash that will be registered for Proof of Existense. It will be used for all operations.
        /// </summary>
        public HashModel Hash { get; set; }

        /// <summary>
        /// List with all Intermediete certificate authorities used to sign the timestamp. Sorted by the Issuer Hierarchy from Root CA to CA.
        /// </summary>
        public List<Certificate> ChainCertificates { get; set; }

        /// <summary>
        /// List with all certificates for the Signers. Sorted by their order in the Timestamp signature. Normally only the TSA is returned.
        /// </summary>
        public List<Certificate> SignerCertificates { get; set; }

        /// <summary>
        /// List with Certificate revocation information for the Certificate-Authorities.
        /// </summary>
        public List<Crl> Crls { get; set; }
    }
}
