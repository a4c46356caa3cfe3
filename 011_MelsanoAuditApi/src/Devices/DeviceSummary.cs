/*
 * Device record with its identity, owning subscription, vendor and product identifiers, name,
 * optional type and timestamps.
 */
using System;

namespace Melsano.Audit.Api.Devices
{
    public class DeviceSummary
    {
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public string? ProductId { get; set; }
        public string? VendorId { get; set; }

        public string? Name { get; set; }

        public DeviceTypes? Type { get; set; }

        /// <summary>
        /// DateTimeOffset keeps the UTC offset with each timestamp.
        /// </summary>
        public DateTimeOffset DateCreated { get; set; }
        public DateTimeOffset DateUpdated { get; set; }
    }
}
