namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Name types
/// </summary>
public enum KmipNameTypes
{
    /// <summary>
    /// These are KMIP name type values.
    /// </summary>
    UninterpretedTextString = 0x01,
    URI = 0x02
}
