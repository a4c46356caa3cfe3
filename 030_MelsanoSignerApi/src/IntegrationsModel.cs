/*
 * Integration settings request whose one required part is the webhook configuration.
 */
using Melsano.Signer.Api.Signature;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api
{
    public class IntegrationsModel
    {
        [Required]
        public WebhookSettingsRequest Webhook { get; set; }
    }
}
