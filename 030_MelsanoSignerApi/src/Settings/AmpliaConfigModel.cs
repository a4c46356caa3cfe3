namespace Melsano.Signer.Api.Settings;

/// <summary>
/// Reports the Amplia integration state. Both flags are false when not set.
/// </summary>
public class AmpliaConfigModel
{
    /// <summary>
    /// Whether Amplia certificates integration is configured, including API keys, user, and password.
    /// </summary>
    public bool IsConfigured { get; set; }

    /// <summary>
    /// Whether the ability to generate Amplia Attribute Certificates is enabled in the front-end.
    /// </summary>
    public bool EnableAttributeCertificate { get; set; }
}
