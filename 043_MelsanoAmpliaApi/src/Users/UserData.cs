/*
 * Binds the shared engine user input to this API's authorization data and role types.
 */
using Melsano.Amplia.Api.Authorization;
using Melsano.Spa.Api.Users;

namespace Melsano.Amplia.Api.Users
{
    public class UserData : EngineUserData<AuthorizationData, RootAuthorizationData, Roles, RootRoles>
    {

    }
}
