/*
 * Binds the shared engine authorization data to this API's Roles enum.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.Audit.Api.Authorization
{
    public class AuthorizationData : EngineAuthorizationData<Roles>
    {
    }
}
