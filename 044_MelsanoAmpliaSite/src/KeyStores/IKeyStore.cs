using System.Security.Cryptography;

namespace Melsano.Amplia.Site.KeyStores;

/// <summary>
/// This interface provides basic support for a key store.
/// 
/// All keys are generated with an exportable private key in an encrypted form.
/// This allows key import for backup and disaster recover purposes (unless the key store implementation does not support this or is in a specific FIPS mode).
/// A generated key can also be protected with a password.
/// The user of this exportable key does not need to be aware of the encryption mechanics. They are handled by the implementation automatically.
/// </summary>
public interface IKeyStore
{
    /// <summary>
    /// Config is only meaningful after Initialize has been called.
    /// </summary>
    KeyStoreConfig Config { get; }
    string Name { get; }
    bool SupportsKeyDeletion { get; }
    bool SupportsPartitionDeletion { get; }
    bool SupportsPartitioning { get; }
    bool SupportsGetDate { get; }
    bool SupportsGetPartitionLockStatus { get; }
    bool SupportsSetPartitionLockStatus { get; }
    bool SupportsAes { get; }

    /// <summary>
    /// The digest algorithm used for producing OTP values. 
    /// Providers are responsible for creating the OTP keys accordingly.
    /// </summary>
    HashAlgorithmName OtpDigestAlgorithm { get; }

    /// <summary>
    /// The size of the OTP code to generate
    /// </summary>
    int OtpCodeSize { get; }

    /// <summary>
    /// The maximum size allowed for a PIN or null if unknown (e.g. unlimited)
    /// </summary>
    int? MaxPinSize { get; }

    /// <summary>
    /// Must be called once before any connect call, because the implementation reads its settings
    /// from config.
    /// </summary>
    void Initialize(KeyStoreConfig config);

    /// <summary>
    /// Connects to the root partition.
    /// The SFNT provider may support only one connection per process, so the result value must be disposed to release the resources.
    /// </summary>
    Task<IKeyStoreCsp> ConnectRootAsync();

    /// <summary>
    /// The PIN set here is the one that later ConnectPartitionPin and ConnectPartitionPinOtp calls
    /// must supply.
    /// </summary>
    Task<IKeyStorePartitionInfo> CreatePartitionAsync(string pin);

    /// <summary>
    /// The SFNT provider may support only one connection per process, so the result value must be disposed to release the resources.
    /// </summary>
    Task<IKeyStoreCsp> ConnectPartitionPinAsync(IKeyStorePartitionInfo partitionInfo, string pin, bool bypassOtp = false, bool isLastAttempt = false);

    /// <summary>
    /// The SFNT provider may support only one connection per process, so the result value must be disposed to release the resources.
    /// </summary>
    Task<IKeyStoreCsp> ConnectPartitionPinOtpAsync(IKeyStorePartitionInfo partitionInfo, string pin, string otpSeedName, string otpValue, int stepSeconds, int verificationWindow, bool isLastAttempt = false);


    /// <summary>
    /// The SFNT provider may support only one connection per process, so the result value must be disposed to release the resources.
    /// </summary>
    Task<IKeyStoreCsp> ConnectPartitionTokenAsync(IKeyStorePartitionInfo partitionInfo, string token);

    /// <summary>
    /// Call only when SupportsPartitionDeletion is true. The same applies to GetDateAsync and
    /// SupportsGetDate, and to the lock status methods and their Supports flags.
    /// </summary>
    Task DeletePartitionAsync(IKeyStorePartitionInfo partitionInfo);
    Task<DateTimeOffset> GetDateAsync();
    Task<KeyStorePartitionLockStatus> GetPartitionLockStatusAsync(IKeyStorePartitionInfo partitionInfo);
    Task SetPartitionLockStatusAsync(IKeyStorePartitionInfo partitionInfo, bool newLockValue);
}
