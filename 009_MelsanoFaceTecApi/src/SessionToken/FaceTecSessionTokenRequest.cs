/*
 * Empty request type that carries only the inherited user agent.
 */
namespace Melsano.FaceTec.Api.SessionToken
{
    public class FaceTecSessionTokenRequest : FaceTecBaseRequest
    {
    }
}
