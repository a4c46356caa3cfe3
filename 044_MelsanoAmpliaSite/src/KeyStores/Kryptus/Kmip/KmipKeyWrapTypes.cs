namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Possible types of KMIP key wrapping
/// </summary>
public enum KmipKeyWrapTypes
{
    /// <summary>
    /// These are KMIP key wrap type values.
    /// </summary>
    NotWrapped = 0x01,
    AsRegistered = 0x02
}
