namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>How a gateway settings field is treated by the UI and the API.</summary>
public enum GatewaySettingKinds
{
    /// <summary>Plain, non-secret text (e.g. merchant id, account id).</summary>
    Text,

    /// <summary>A credential — masked on input; the stored value is never returned in the clear.</summary>
    Secret,

    /// <summary>A boolean toggle.</summary>
    Flag,
}
