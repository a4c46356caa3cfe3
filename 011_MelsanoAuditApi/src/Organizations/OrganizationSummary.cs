using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Organizations
{
    public class OrganizationSummary
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Organizations link to a subscription, and the dates are non-nullable, so unset values
        /// arrive as defaults.
        /// </summary>
        public Guid SubscriptionId { get; set; }
        public string? Name { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        public DateTimeOffset DateUpdated { get; set; }
        /// <summary>
        /// Note: This is not the Inventory Key used to scan workstations.
        /// This key is used as part of the url prefix, along with the ProductId
        /// </summary>
        public string? Key { get; set; }
    }
}
