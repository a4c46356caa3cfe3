namespace Melsano.Signer.Api.Settings;

/// <summary>
/// A plain int with no range check here; it is zero when unset.
/// </summary>
public class EnvelopesConfigModel
{
    /// <summary>
    /// Defines the max number of files that can be uploaded with an envelope.
    /// </summary>
    public int MaxNumberFiles { get; set; }
}
