/*
 * Wraps the required webhook settings sent when configuring integrations.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api
{
    public class IntegrationsModel
    {

        [Required]
        public WebhookSettingsRequest Webhook { get; set; }

    }

}
