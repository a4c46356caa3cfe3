/*
 * Describes an application by id, its SubscriptionId, name and root roles, plus one
 * SubscriptionAccessModel per subscription listing the roles held there.
 */
using Melsano.AmpliaReg.Api.Authorization;
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Applications
{
    public class ApplicationModel
    {
        public Guid Id { get; set; }

        public Guid SubscriptionId { get; set; }

        public string Name { get; set; }

        public IEnumerable<RootRoles> RootRoles { get; set; }

        public List<SubscriptionAccessModel> Subscriptions { get; set; }
    }
}
