/*
 * Pairs each KMIP attribute code with the text name held in its Code attribute.
 */
using Melsano.DataAnnotations;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Attribute names
/// </summary>
public enum KmipAttributeNames
{
    [Code("Cryptographic Algorithm")]
    CryptographicAlgorithm = 0x01,

    [Code("Cryptographic Length")]
    CryptographicLength = 0x02
}
