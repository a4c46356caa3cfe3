/*
 * Closes the engine user model over subscription access and root roles, adding an identifier and
 * an optional birth date.
 */
using Melsano.AmpliaRegNg.Api.Authorization;
using Melsano.Spa.Api.Users;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Users
{
    public class UserModel : EngineUserModel<SubscriptionAccessModel, RootRoles>
    {
        public string Identifier { get; set; }

        public DateTime? BirthDate { get; set; }
    }
}
