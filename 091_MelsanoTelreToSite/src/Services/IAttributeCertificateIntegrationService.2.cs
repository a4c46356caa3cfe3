using Melsano.Pki;
using Melsano.Amplia.Client;

using System.Collections.Specialized;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// The query parameter, the suitability metadata subset and the suitability check work together
    /// when deciding whether a certificate may sign again.
    /// </summary>
    public interface IAttributeCertificateIntegrationService
    {
        /// <summary>
        /// Gets the query parameter to be used against Amplia's service to get attribute certs.
        /// </summary>
        string GetQueryParameter(PKCertificate certificate);

        /// <summary>
        /// Gets only the metadata items relevant to deciding if new attribute signatures can be applied on a subject where a signature has already
        /// been made.
        /// </summary>
        NameValueCollection GetSuitabilityRelevantMetadata(NameValueCollection metadata);

        /// <summary>
        /// Given the current content of a cert from the perspective of the TelreTo (which will be old and need updating before signing) and the metadata of all 
        /// existing signatures, determines if we can sign using this cert.
        /// </summary>
        bool IsSuitable(Certificate certificate, NameValueCollection metadata);
    }
}
