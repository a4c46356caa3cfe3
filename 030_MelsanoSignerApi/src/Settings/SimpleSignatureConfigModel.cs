namespace Melsano.Signer.Api.Settings;

/// <summary>
/// Negative flag: its false default keeps the simple option available.
/// </summary>
public class SimpleSignatureConfigModel
{
    /// <summary>
    /// Whether the simple signature option should be disabled
    /// </summary>
    public bool Disabled { get; set; }

    /// <summary>
    /// Authentication configuration for the document signature
    /// </summary>
    public SimpleSignatureAuthenticationConfigModel Authentication { get; set; }
}
