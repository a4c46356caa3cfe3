namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Possible types of protocols
/// </summary>
public enum KmipProtocols
{
    /// <summary>
    /// Values are not sequential, for example UNIX_JSON is 10 and UNIX_TTLV is 11, so never derive
    /// them by order.
    /// </summary>
    TTLV = 1,
    HTTPS_TTLV = 2,
    HTTPS_JSON = 3,
    HTTPS_XML = 4,
    UNIX_TTLV = 11,
    UNIX_JSON = 10,
    UNIX_XML = 12
}
