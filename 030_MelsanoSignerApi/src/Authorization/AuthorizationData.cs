/*
 * Closes the engine authorization data over Roles; it adds no members.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.Signer.Api.Authorization
{
    public class AuthorizationData : EngineAuthorizationData<Roles>
    {
    }
}
