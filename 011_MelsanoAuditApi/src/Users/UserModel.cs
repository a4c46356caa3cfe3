/*
 * Engine user model, typed with SubscriptionAccessModel and RootRoles.
 */
using Melsano.Audit.Api.Authorization;
using Melsano.Spa.Api.Users;

namespace Melsano.Audit.Api.Users
{
    public class UserModel : EngineUserModel<SubscriptionAccessModel, RootRoles>
    {
    }
}
