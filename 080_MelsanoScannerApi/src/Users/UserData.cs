/*
 * Binds the shared user data type to this API's authorization data and role enums.
 */
using Melsano.Scanner.Api.Authorization;
using Melsano.Spa.Api.Users;

namespace Melsano.Scanner.Api.Users;

public class UserData : EngineUserData<AuthorizationData,RootAuthorizationData,Roles,RootRoles>
{
}
