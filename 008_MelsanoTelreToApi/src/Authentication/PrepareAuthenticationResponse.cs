/*
 * Gives the State to send back on completion, the parameters to sign, and the digest algorithm and
 * value.
 */
namespace Melsano.TelreTo.Api.Authentication
{
    public class PrepareAuthenticationResponse
    {
        public string State { get; set; }
        public SignatureParametersModel ToSign { get; set; }
        public DigestAlgorithmAndValueModel ToSignHash { get; set; }
    }
}
