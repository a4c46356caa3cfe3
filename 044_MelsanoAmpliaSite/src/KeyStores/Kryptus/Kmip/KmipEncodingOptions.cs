namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Fixed encoding options
/// </summary>
public enum KmipEncodingOptions
{
    /// <summary>
    /// These are KMIP encoding option values. TTLV is the binary tag, type, length, value encoding.
    /// </summary>
    NoEncoding = 0x01,

    TTLVEncoding = 0x02
}
