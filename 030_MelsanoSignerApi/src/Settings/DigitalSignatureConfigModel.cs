namespace Melsano.Signer.Api.Settings;

/// <summary>
/// Digital signature counterpart of the electronic signature evidence and geolocation flags.
/// </summary>
public class DigitalSignatureConfigModel
{
    /// <summary>
    /// Defines if signer evidences should be retrieved.
    /// </summary>
    public bool CollectEvidences { get; set; }

    /// <summary>
    /// Defines if geolocation data is required for digital signatures.
    /// </summary>
    public bool IsGeolocationRequired { get; set; }
}
