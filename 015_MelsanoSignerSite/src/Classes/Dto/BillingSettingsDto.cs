namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// Instance billing settings.
/// </summary>
public class BillingSettingsDto
{
    /// <summary>
    /// Storage id of the billing webhook settings JSON.
    /// </summary>
    public string WebhookSettingsStorageId { get; set; }
}
