/*
 * Read view of gateway configuration: overall and interface-level enable flags, Iugu settings with
 * secrets only as masked strings, the keys of settings found invalid, and a refresh interval.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Billing;

public class PaymentGatewaySettingsModel
{
    public PaymentGatewaySettingsModel()
    {
        // Starts with an empty list, so callers can add keys without checking for null.
        InvalidSettingKeys = new();
    }

    public bool Enabled { get; set; }
    public bool EnabledFromInterface { get; set; }
    public IuguSettingsModel Iugu { get; set; }
    public List<string> InvalidSettingKeys { get; set; }
    public int RefreshIntervalMinutes { get; set; }
}

public class IuguSettingsModel
{
    public IuguSettingsModel()
    {
    }

    public string AccountId { get; set; }
    public bool TestMode { get; set; }
    public string ApiTokenMasked { get; set; }
    public string WebhooksAuthKeyMasked { get; set; }
    /// <summary>
    /// Mirrors the Iugu fields with one boolean each; the other model types leave their nested
    /// objects null until set.
    /// </summary>
    public IuguSettingSourcesModel Sources { get; set; }
}

public class IuguSettingSourcesModel
{
    public IuguSettingSourcesModel()
    {
    }

    public bool AccountId { get; set; }
    public bool TestMode { get; set; }
    public bool ApiToken { get; set; }
    public bool WebhooksAuthKey { get; set; }
}
