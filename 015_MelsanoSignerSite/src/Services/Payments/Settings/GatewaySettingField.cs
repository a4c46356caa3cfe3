namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// Declares an operator-supplied setting of a payment gateway: the configuration
/// key it uses, the storage category of its value, and whether it is part of the
/// gateway's account identity rather than a credential.
/// </summary>
public sealed class GatewaySettingField
{
    /// <summary>
    /// isStoredAccountKey defaults to false, so a field counts as account identity only when
    /// declared so. Otherwise it is a credential used to reach the account.
    /// </summary>
    public GatewaySettingField(string key, GatewaySettingKinds kind, bool isStoredAccountKey = false)
    {
        Key = key;
        Kind = kind;
        IsStoredAccountKey = isStoredAccountKey;
    }

    public string Key { get; }
    public GatewaySettingKinds Kind { get; }

    /// <summary>
    /// Whether the setting is the identity the gateway's account is stored under
    /// (e.g. the Moip token, or the Iugu account id and live API token pair),
    /// rather than a credential used to reach it.
    /// </summary>
    public bool IsStoredAccountKey { get; }
}
