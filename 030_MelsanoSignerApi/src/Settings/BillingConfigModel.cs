namespace Melsano.Signer.Api.Settings;

/// <summary>
/// Billing module flags. AppGeneralConfigModel.EnableBilling is a separate switch that holds its
/// own value.
/// </summary>
public class BillingConfigModel
{
    /// <summary>
    /// Defines if the billing module is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Defines if change settings are enabled.
    /// </summary>
    public bool EnableBillingPlanHiring { get; set; }

    /// <summary>
    /// Defines if basic users are granted permissions to view the organization's billing information.
    /// </summary>
    public bool AllowBasicUsersToViewOrganizationBillingInformation { get; set; }
}
