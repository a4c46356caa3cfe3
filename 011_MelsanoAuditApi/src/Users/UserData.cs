/*
 * Engine user data, typed with this API's authorization data and role enums.
 */
using Melsano.Audit.Api.Authorization;
using Melsano.Spa.Api.Users;

namespace Melsano.Audit.Api.Users
{
    public class UserData : EngineUserData<AuthorizationData, RootAuthorizationData, Roles, RootRoles>
    {
    }
}
