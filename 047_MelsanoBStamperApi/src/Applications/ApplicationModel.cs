using Melsano.BStamper.Api.Authorization;
using System;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Applications
{
    /// <summary>
    /// An application that is a subscription's agent. Contains information used for the application to communicate correctly with the Explorer.
    /// </summary>
    public class ApplicationModel
    {
        /// <summary>
        /// Subscriptions lists per-subscription access, separate from RootRoles which sit at the
        /// root level.
        /// </summary>
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public string? Name { get; set; }
        public IEnumerable<RootRoles>? RootRoles { get; set; }
        public List<SubscriptionAccessModel>? Subscriptions { get; set; }
    }
}
