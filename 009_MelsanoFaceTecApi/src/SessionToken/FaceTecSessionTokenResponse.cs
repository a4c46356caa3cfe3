/*
 * Carries a session token string along with the base outcome flags.
 */
namespace Melsano.FaceTec.Api.SessionToken;

public class FaceTecSessionTokenResponse : FaceTecBaseResponse
{
    public string SessionToken { get; set; }
}
