namespace Melsano.Signer.Api.Settings;

/// <summary>
/// Simple and Advanced may be null. DefaultType takes the enum's zero value when omitted, whether
/// or not the modal is enabled.
/// </summary>
public class SignatureTypesConfigModel
{
    /// <summary>
    /// Whether the signature type choice modal should be enabled
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Default signature type to be selected in the modal
    /// </summary>
    public SignatureTypes DefaultType { get; set; }

    /// <summary>
    /// Configuration for SimpleSignatureType
    /// </summary>
    public SimpleSignatureConfigModel Simple { get; set; }

    /// <summary>
    /// Configuration for AdvancedSignatureType
    /// </summary>
    public AdvancedSignatureConfigModel Advanced { get; set; }
}
