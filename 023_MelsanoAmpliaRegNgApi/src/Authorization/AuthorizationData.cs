/*
 * Binds the engine authorization data to this application's Roles enumeration.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.AmpliaRegNg.Api.Authorization
{
    public class AuthorizationData : EngineAuthorizationData<Roles>
    {
    }
}
