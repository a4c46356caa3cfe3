using System.Collections.Generic;
using System;
using Melsano.Spa.Api.Authorization;

namespace Melsano.Signer.Api.Authorization
{
    /// <summary>
    /// A user's access to a subscription with their Roles.
    /// </summary>
    public class SubscriptionAccessModel : EngineSubscriptionAccessModel<Roles>
    {
        public List<AuthenticationTypes> AuthenticationTypes { get; set; }
        public string IpAddress { get; set; }
        public DateTimeOffset VersionCreationDate { get; set; }
    }
}
