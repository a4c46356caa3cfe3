/*
 * A read model for an ordered notification provider entry per channel, a reorder item pairing an
 * entry id with its new position, and a request to enable or disable an entry.
 */
using System;

namespace Melsano.Signer.Api.Notifications.Providers
{
    public class NotificationProviderEntryModel
    {
		public Guid? Id { get; set; }
		public NotificationChannel Channel { get; set; }
		public string? ProviderName { get; set; }
		public int Order { get; set; }
		public bool HasData { get; set; }
		public decimal PerformanceScore { get; set; }
		public bool IsEnabled { get; set; }
    }

    public class NotificationProviderEntryReorderItem
    {
        public Guid Id { get; set; }
		public int Order { get; set; }
	}

    public class NotificationProviderSetEnabledRequest
    {
        public bool IsEnabled { get; set; }

    }
}
