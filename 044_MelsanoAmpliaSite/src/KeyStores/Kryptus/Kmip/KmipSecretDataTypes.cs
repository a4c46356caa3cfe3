namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Secret data types
/// </summary>
public enum KmipSecretDataTypes
{
    /// <summary>
    /// These are KMIP secret data types. Seed is used for OTP seeds.
    /// </summary>
    Password = 0x01,
    Seed = 0x02
}
