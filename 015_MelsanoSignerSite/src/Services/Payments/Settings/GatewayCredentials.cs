namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// AccountId is null for payment methods that need no account.
/// </summary>
public class GatewayCredentials
{
    public string ApiKey { get; set; }
    public bool TestMode { get; set; }

    /// <summary>
    /// The gateway's account identifier, when the payment method
    /// requires one. Some payment methods don't use an account.
    /// </summary>
    public string? AccountId { get; set; }
}
