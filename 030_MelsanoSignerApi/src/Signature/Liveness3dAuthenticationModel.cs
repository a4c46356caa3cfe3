/*
 * Holds one settable session identifier string, with no validation or behavior.
 */
namespace Melsano.Signer.Api.Signature
{
    public class Liveness3dAuthenticationModel
    {
        public string SessionId { get; set; }
    }
}
