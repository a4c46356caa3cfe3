/*
 * Agreement signing result: the next State, ExpiresIn and the digest of the agreement to sign.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class SignOnlineIssuanceAgreementResponse
    {
        public string State { get; set; }
        public int ExpiresIn { get; set; }
        public DigestAlgorithmAndValueModel AgreementToSignHash { get; set; }
    }
}
