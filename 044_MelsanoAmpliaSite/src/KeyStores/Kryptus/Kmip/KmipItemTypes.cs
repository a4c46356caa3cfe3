namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// These codes identify the data type of the item.
/// </summary>
public enum KmipItemTypes
{
    /// <summary>
    /// These are KMIP item type codes in TTLV encoding and must match the protocol values.
    /// </summary>
    Structure = 0x01,
    Integer = 0x02,
    LongInteger = 0x03,
    BigInteger = 0x04,
    Enumeration = 0x05,
    Boolean = 0x06,
    TextString = 0x07,
    ByteString = 0x08,
    DateTime = 0x09,
    Interval = 0x0A,
    TestStorage = 0x0B,
}
