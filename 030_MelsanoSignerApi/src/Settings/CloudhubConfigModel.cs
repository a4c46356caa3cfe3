namespace Melsano.Signer.Api.Settings;

/// <summary>
/// Single switch; its false default leaves the integration off.
/// </summary>
public class CloudhubConfigModel
{
    /// <summary>
    /// Defines if cloudhub integration is enabled.
    /// </summary>
    public bool Enabled { get; set; }
}
