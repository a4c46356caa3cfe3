namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Mask generator algorithms
/// </summary>
public enum KmipMaskGenerators
{
    /// <summary>
    /// This is the only mask generator defined by KMIP.
    /// </summary>
    MGF1 = 0x01
}
