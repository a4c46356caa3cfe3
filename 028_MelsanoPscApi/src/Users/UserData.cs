/*
 * User input closing EngineUserData over this API's authorization and role types, adding a Cpf
 * string.
 */
using Melsano.Psc.Api.Authorization;
using Melsano.Spa.Api.Users;

namespace Melsano.Psc.Api.Users
{
    public class UserData : EngineUserData<AuthorizationData, RootAuthorizationData, Roles, RootRoles>
    {
        public string Cpf { get; set; }
    }
}
