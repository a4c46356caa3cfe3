/*
 * Carries the Nonce bytes that start a certificate test.
 */
namespace Melsano.AmpliaReg.Api.Authentication
{
    public class StartCertTestResponse
    {
        public byte[] Nonce { get; set; }
    }
}
