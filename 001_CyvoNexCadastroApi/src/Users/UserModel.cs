/*
 * Binds the engine user view to SubscriptionAccessModel and RootRoles, and adds CPF and RG
 * strings.
 */
using CyvoNex.Cadastro.Api.Authorization;

namespace CyvoNex.Cadastro.Api.Users
{
    public class UserModel : Melsano.Spa.Api.Users.EngineUserModel<SubscriptionAccessModel, RootRoles>
    {
        public string Cpf { get; set; }
        public string Rg { get; set; }
    }
}
