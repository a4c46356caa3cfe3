/*
 * User data over the engine base, typed with this API's authorization and role classes, adding an
 * identifier with its type, a phone and the creating subscription id.
 */
using Melsano.Signer.Api.Authorization;
using Melsano.Spa.Api.Users;
using System;

namespace Melsano.Signer.Api.Users
{
    public class UserData : EngineUserData<AuthorizationData, RootAuthorizationData, Roles, RootRoles>
    {
        public IdentifierTypes? IdentifierType { get; set; }

        public string Identifier { get; set; }

        public string Phone { get; set; }

        public Guid? CreatedBySubscriptionId { get; set; }
    }
}
