/*
 * Engine user model typed with SubscriptionAccessModel and RootRoles, adding identifier, phone,
 * creating subscription and identifiers; Identifiers is an IEnumerable, so it offers no add or
 * index through this property.
 */
using Melsano.Signer.Api.Authorization;
using Melsano.Spa.Api.Users;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Users
{
    public class UserModel : EngineUserModel<SubscriptionAccessModel, RootRoles>
    {
        public string Identifier { get; set; }

        public string Phone { get; set; }

        public Guid? CreatedBySubscriptionId { get; set; }

        public IEnumerable<UserIdentifierModel> Identifiers { get; set; }
    }
}
