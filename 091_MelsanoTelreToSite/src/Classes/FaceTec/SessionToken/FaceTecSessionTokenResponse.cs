/*
 * The base response with a session token string added.
 */
using Melsano.FaceTec.Api;
namespace Melsano.TelreTo.Site.Classes.FaceTec.SessionToken;

public class FaceTecSessionTokenResponse : FaceTecBaseResponse
{
    public string SessionToken { get; set; }
}
