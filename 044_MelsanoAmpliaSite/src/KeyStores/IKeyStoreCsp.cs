using Melsano.Amplia.Api.Keys;
using Melsano.Pki;
using System.Security.Cryptography;

namespace Melsano.Amplia.Site.KeyStores;

/// <summary>
/// Represents a key store connection with a partition. All keys are generated with an exportable private key in an encrypted form.
/// This allows key import for backup and disaster recover purposes (unless the key store implementation does
/// not support this or is in a specific FIPS mode). The user of this exportable key 
/// does not need to be aware of the encryption mechanics. The keys are handled by the implementation
/// automatically.
/// 
/// Note: your will lose the current value of any <see cref="KeyStoreParameters"/> after calling the any method
/// that requires the specific passphrase, because this passphrase is included in it. To avoid
/// this problem, call <see cref="IKeyStoreCsp.NormalizeParametersAsync"/> before calling any of these methods.
/// This way, your key store info won't contain the actual passphrase.
/// </summary>
public interface IKeyStoreCsp : IDisposable
{
    /// <summary>
    /// Gets the partition name
    /// </summary>
    string? Partition { get; }

    /// <summary>
    /// Strips passphrase values present in the properties. This is necessary to avoid storing passphrase values.
    /// </summary>
    Task<KeyStoreParameters> NormalizeParametersAsync(KeyStoreParameters keyParams);
        
    /// <summary>
    /// Creates a new RSA key
    /// </summary>
    /// <param name="name">The name for the the key container that will be created, not including the partition name.</param>
    /// <param name="size">The size (in bits) for the new key</param>
    /// <returns>a <see cref="KeyStoreParameters"/>, to be used in later key store operations</returns>
    Task<KeyStoreParameters> CreateRSAKeyAsync(string name, int size);

    /// <summary>
    /// Creates a new EC key
    /// </summary>
    /// <param name="name">The name for the the key container that will be created, not including the partition name.</param>
    /// <param name="curveOid">one of the OIDs listed in <see cref="ECCurveOids"/></param>
    /// <returns>a <see cref="KeyStoreParameters"/>, to be used in later key store operations</returns>
    Task<KeyStoreParameters> CreateECKeyAsync(string name, string curveOid);

    /// <summary>
    /// Imports an encrypted key (include the encrypted private key, without exposing it in clear text)
    /// </summary>
    Task<KeyStoreParameters> ImportKeyAsync(string name, AsymmetricAlgorithm csp);

    /// <summary>
    /// Creates a new AES key
    /// </summary>
    Task<KeyStoreParameters> CreateAesKey(string name, int size);

    /// <summary>
    /// Imports an encrypted key (include the encrypted private key, without exposing it in clear text)
    /// </summary>
    Task<KeyStoreParameters> ImportAesKeyAsync(string name, byte[] key);

    /// <summary>
    /// Encrypts data using a AES key with CBC block mode
    /// </summary>
    Task<byte[]> EncryptAesAsync(KeyStoreParameters keyParams, byte[] plaintext, byte[] iv);

    /// <summary>
    /// Decrypts data using a AES key with CBC block mode
    /// </summary>
    Task<byte[]> DecryptAesAsync(KeyStoreParameters keyParams, byte[] ciphertext, byte[] iv);

    /// <summary>
    /// Returns metadata only. It is also used as a cheap health probe.
    /// </summary>
    Task<KeyInfo> GetKeyInfoAsync(KeyStoreParameters keyParams);
    Task<Pki.PublicKey?> GetPublicKeyAsync(KeyStoreParameters keyParams);
    /// <summary>
    /// legacyPin is only for keys that still need a per-call PIN. Cancellation stops the wait, but
    /// it cannot undo an operation the device has already performed.
    /// </summary>
    Task<byte[]> SignHashAsync(KeyStoreParameters keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, string? legacyPin = null, CancellationToken cancellationToken = default);
    Task<byte[]> DecryptAsync(KeyStoreParameters keyParams, CipherAlgorithmAndValueModel cipher, string? legacyPin = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// The KMIP server executing the request must have the user's credentials for deleting an exportable key
    /// </summary>
    Task DeleteKeyAsync(KeyStoreParameters keyParams);

    /// <summary>
    /// Opens a new authentication session. The key store method calls initiated on this session won't require a pin until the session expires.
    /// This is only supported on some take media.
    /// </summary>
    /// <param name="proposedLifetime">a recommended lifetime for the session.</param>
    /// <returns>a tuple containing the new token value and its lifetime (sometimes the key store cannot generate a token with the requested lifetime).</returns>
    Task<(string value, TimeSpan lifetime)> IssueAuthenticationTokenAsync(TimeSpan proposedLifetime);

    /// <summary>
    /// The returned seed value is secret and must be provisioned to the user's authenticator. Only
    /// the seed name should be persisted.
    /// </summary>
    Task<(string otpSeedName, byte[] seedValue)> GenerateOtpSeedAsync(IKeyStorePartitionInfo partitionInfo, int stepSeconds);
    /// <summary>
    /// oldPin must match the current PIN. After this call, existing stored PINs for the partition
    /// stop working.
    /// </summary>
    Task ChangePinAsync(IKeyStorePartitionInfo partitionInfo, string oldPin, string newPin);
}
