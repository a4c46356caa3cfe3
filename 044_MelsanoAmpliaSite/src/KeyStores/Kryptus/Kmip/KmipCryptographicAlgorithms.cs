namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Cryptographic Algorithms
/// </summary>
public enum KmipCryptographicAlgorithms
{
    /// <summary>
    /// Only the KMIP algorithm values this client needs are listed. Their numbers must match the
    /// standard.
    /// </summary>
    AES = 0x03,
    RSA = 0x04
}
