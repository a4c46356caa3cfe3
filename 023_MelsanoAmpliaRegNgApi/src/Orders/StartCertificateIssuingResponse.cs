/*
 * Result of starting certificate issuing, with StartCertificateIssuingFailures. It returns a hash
 * to sign and its digest algorithm, an agreement URL, the next State, ExpiresIn and bad key size
 * details.
 */
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartCertificateIssuingResponse: FailableResponse<StartCertificateIssuingFailures>
    {
        public byte[] ToSignHash { get; set; }
        public string DigestAlgorithm { get; set; }
        public string AgreementUrl { get; set; }
        public string State { get; set; }
        public int ExpiresIn { get; set; }
        public BadKeySizeInfo BadKeySizeInfo { get; set; }
    }
}
