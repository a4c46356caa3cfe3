/*
 * Holds the NFEio API key, the company id and the webhook secret.
 */
namespace Melsano.Signer.Site.Configuration;

public class NFEioConfig
{
    public string ApiKey { get; set; }
    
    public string CompanyId { get; set; }
    
    public string WebhookSecretKey { get; set; }
}
