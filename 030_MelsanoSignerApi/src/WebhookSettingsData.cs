/*
 * Webhook configuration shared by requests and stored settings: target and authentication, the
 * event types chosen, the failure limit, and alerting options.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api
{
    public class WebhookSettingsData
    {
        public WebhookAuthenticationTypes AuthType { get; set; }

        public string Url { get; set; }

        public string Token { get; set; }

        /// <summary>
        /// Nullable, so an unset limit stays distinct from zero.
        /// </summary>
        public int? MaxFailuresPerHour { get; set; }

        public List<string> SuspensionNotificationEmails { get; set; }

        /// <summary>
        /// Only the listed WebhookTypes are selected; the list itself may be null.
        /// </summary>
        public List<WebhookTypes> EventTypes { get; set; }

        public bool UnavailabilityAlertsEnabled { get; set; }

        public bool RegenerateSecret { get; set; }
        public bool Enabled { get; set; }
    }
}
