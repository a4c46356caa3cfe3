/*
 * User view closing EngineUserModel over SubscriptionAccessModel and RootRoles, adding Cpf.
 */
using Melsano.Psc.Api.Authorization;
using Melsano.Spa.Api.Users;

namespace Melsano.Psc.Api.Users
{
    public class UserModel : EngineUserModel<SubscriptionAccessModel, RootRoles>
    {
        public string Cpf { get; set; }
    }
}
