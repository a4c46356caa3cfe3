namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Possible types of credentials in the KMIP protocol
/// </summary>
public enum KmipCredentialTypes : uint
{
    /// <summary>
    /// Values of 0x80000000 and above are vendor extensions to the KMIP standard credential types.
    /// </summary>
    UsernameAndPassword = 0x00000001,

    Device = 0x00000002,

    Attestation = 0x00000003,

    /// <summary>
    /// Values from here on are vendor extensions and are accepted only by servers of the same
    /// vendor.
    /// </summary>
    ConnectionCertificate = 0x80000001,

    OTP = 0x80000002,

    Session = 0x80000003,

    /// <summary>
    /// in this case, the string idCredential contains a jwt
    /// </summary>
    ClientToken = 0x80000004,

    KNETConnectedToken = 0x80000005
}
