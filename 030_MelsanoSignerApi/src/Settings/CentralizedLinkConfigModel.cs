namespace Melsano.Signer.Api.Settings;

/// <summary>
/// All flags default to false, which leaves the feature off and requires no digital signature.
/// </summary>
public class CentralizedLinkConfigModel
{
    /// <summary>
    /// Enables the centralized link feature.
    /// </summary>
    public bool Enabled { get; set; }
    
    /// <summary>
    /// When enabled, requires the participant to sign the document with digital signature before complete the document protected by centralized link.
    /// </summary>
    public bool RequireDigitalSignature { get; set; }
    
    /// <summary>
    /// Allow the participant to deny the requirement to sign with digital signature before complete the document protected by centralized link.
    /// </summary>
    public bool AllowRefusal { get; set; }
}
