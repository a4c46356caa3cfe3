/*
 * Binds the engine user input to this API's authorization data types and role enums, and adds an
 * RG string but no CPF.
 */
using CyvoNex.Cadastro.Api.Authorization;

namespace CyvoNex.Cadastro.Api.Users
{
    public class UserData : Melsano.Spa.Api.Users.EngineUserData<AuthorizationData, RootAuthorizationData, Roles, RootRoles>
    {
        public string Rg { get; set; }
    }
}
