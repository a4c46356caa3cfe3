/*
 * Fixes the engine authorization data to this API's Roles, adding no members.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.TelreTo.Api.Authorization
{
    public class AuthorizationData : EngineAuthorizationData<Roles>
    {

    }
}
