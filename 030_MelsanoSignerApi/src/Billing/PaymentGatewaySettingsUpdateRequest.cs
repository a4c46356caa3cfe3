/*
 * Partial update for gateway settings: nullable flags and string fields let a caller send only
 * what changes, while the Remove flags ask to clear the stored token or key.
 */
namespace Melsano.Signer.Api.Billing;

public class PaymentGatewaySettingsUpdateRequest
{
    public PaymentGatewaySettingsUpdateRequest()
    {
    }

    public bool? Enabled { get; set; }
    public IuguSettingsUpdate Iugu { get; set; }
}

public class IuguSettingsUpdate
{
    public IuguSettingsUpdate()
    {
    }

    public string AccountId { get; set; }
    public bool? TestMode { get; set; }
    public string ApiToken { get; set; }
    public string WebhooksAuthKey { get; set; }
    public bool RemoveApiToken { get; set; }
    public bool RemoveWebhooksAuthKey { get; set; }
}
