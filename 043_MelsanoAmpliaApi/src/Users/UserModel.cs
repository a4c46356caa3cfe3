/*
 * Engine user model with subscription access and root roles, plus CPF, phone and an optional date
 * of birth.
 */
using Melsano.Amplia.Api.Authorization;
using Melsano.Spa.Api.Users;
using System;

namespace Melsano.Amplia.Api.Users
{
    public class UserModel : EngineUserModel<SubscriptionAccessModel, RootRoles>
    {
        public string Cpf { get; set; }

        public string Phone { get; set; }

        public DateTime? DateOfBirth { get; set; }
    }
}
