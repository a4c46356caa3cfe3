namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Possible types of supported keys
/// </summary>
public enum KmipObjectTypes
{
    /// <summary>
    /// These are KMIP object type values. Changing any of them breaks requests sent to the server.
    /// </summary>
    Certificate = 1,

    SymmetricKey = 2,

    PublicKey = 3,

    PrivateKey = 4,

    SplitKey = 5,

    Template = 6,

    SecretData = 7,

    OpaqueObject = 8,

    PGPKey = 9
}
