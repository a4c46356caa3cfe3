/*
 * Stored webhook settings adding an Id and runtime state: pause and suspension, unavailability,
 * the timeout choice and a generated secret.
 */
using System;

namespace Melsano.Signer.Api
{
    public class WebhookSettingsModel : WebhookSettingsData
    {
        public Guid Id { get; set; }

        public bool IsPaused { get; set; }

        /// <summary>
        /// Null when no suspension end time is set.
        /// </summary>
        public DateTimeOffset? SuspendedUntil { get; set; }

        public DateTimeOffset? UnavailableSince { get; set; }

        public bool UsesLegacyTimeout { get; set; }

        public int TimeoutSeconds { get; set; }

        public string GeneratedSecret { get; set; }
    }
}
