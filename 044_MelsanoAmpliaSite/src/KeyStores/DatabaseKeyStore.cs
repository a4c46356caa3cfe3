/*
 * Keeps private keys in the application's own storage. Each key is wrapped by ASP.NET Core data
 * protection and, inside a partition, is first encrypted under a random per-partition key. A
 * partition's key sits in its serialized PartitionState, encrypted under a key rederived from the
 * PIN. DatabaseKeyStore's connect methods unwrap it by PIN, by PIN plus TOTP, or from a
 * data-protected authentication token, and hand it to a new DatabaseKeyStoreCsp. That CSP does all
 * key work in process: it creates or imports keys, returns them as DatabaseKeyParameters, and
 * unwraps the private key again on every sign, decrypt or AES call. The root connection has no
 * partition key, so its keys carry only the data-protection layer.
 */
using System.Security.Cryptography;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Melsano.Spa.Engine.DataProtection;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Newtonsoft.Json;
using OtpNet;

namespace Melsano.Amplia.Site.KeyStores;

#pragma warning disable 618
public class DatabaseKeyStore : BaseKeyStore<DatabaseKeyStoreConfig> {
    /// <summary>
    /// Length in bytes of both a partition key and the PIN-derived key that wraps it, so 32 bytes
    /// gives a 256-bit key.
    /// </summary>
    private const int PartitionKeyLength = 32;

    /// <summary>
    /// Everything a partition needs to recover its key, serialized as JSON into
    /// IKeyStorePartitionInfo.ProtectedState under the short property names below; Newtonsoft.Json
    /// writes the byte arrays as base64.
    /// </summary>
    private class PartitionState {
        [JsonProperty("kdp")]
        public string PinKeyDerivationParams { get; set; }
        /// <summary>
        /// Named OTP seeds, empty for a new partition; any entry makes a PIN-only connection fail
        /// unless OTP is bypassed.
        /// </summary>
        [JsonProperty("otps")]
        public Dictionary<string, byte[]> OtpSeeds { get; set; }
        /// <summary>
        /// The partition key encrypted under the PIN-derived key; set to null when the partition is
        /// deleted.
        /// </summary>
        [JsonProperty("pky")]
        public byte[] ProtectedKey { get; set; }

        public string Serialize() {
            return JsonConvert.SerializeObject(this);
        }
        public static PartitionState Deserialize(string state) {
            return JsonConvert.DeserializeObject<PartitionState>(state);
        }
    }
    /// <summary>
    /// Per-connection crypto provider. partitionKey is null for the root connection and set for a
    /// partition, and that alone decides whether stored private keys get the extra symmetric layer.
    /// </summary>
    private class DatabaseKeyStoreCsp : BaseKeyStoreCsp<DatabaseKeyParameters> {
        private const string DataProtectionPurpose = "Melsano.Amplia.Site.KeyStores.DatabaseKeyStore";
        /// <summary>
        /// Data protectors created with different purposes cannot unprotect each other's output, so
        /// an authentication token cannot be opened as a stored private key, nor the reverse.
        /// </summary>
        private const string AuthTokenDataProtectionPurpose = $"{DataProtectionPurpose}:AuthToken";
        private const int OtpSeedLength = 32;

        private readonly DatabaseKeyStore keyStore;
        private readonly IServiceProvider serviceProvider;
        private readonly IRepeatablePasswordKeyDerivator repeatablePasswordKeyDerivator;
        private readonly ISymmetricEncryptor symmetricEncryptor;
        private readonly IDataProtector dataProtector;
        private readonly byte[] partitionKey;

        /// <summary>
        /// Rebuilds a partition connection from a token made by IssueAuthenticationTokenAsync. The
        /// token is the base64 of the partition key protected under the auth-token purpose, so
        /// unprotecting it yields the key without the PIN.
        /// </summary>
        public static DatabaseKeyStoreCsp ConnectPartitionToken(
            DatabaseKeyStore keyStore,
            DatabaseKeyStoreConfig config,
            IServiceProvider serviceProvider,
            IRepeatablePasswordKeyDerivator repeatablePasswordKeyDerivator,
            ISymmetricEncryptor symmetricEncryptor,
            string partitionName,
            string authToken
        ) {
            byte[] partitionKey = getAuthTokenProtector(serviceProvider).Unprotect(Convert.FromBase64String(authToken));
            return new DatabaseKeyStoreCsp(keyStore, config, serviceProvider, repeatablePasswordKeyDerivator, symmetricEncryptor, partitionName, partitionKey);
        }

        /// <summary>
        /// Created on first use, which is seed generation in GenerateOtpSeedAsync.
        /// </summary>
        private readonly Lazy<RandomNumberGenerator> randomNumberGenerator = new Lazy<RandomNumberGenerator>(() => RandomNumberGenerator.Create());

        public DatabaseKeyStoreCsp(
            DatabaseKeyStore keyStore,
            DatabaseKeyStoreConfig config,
            IServiceProvider serviceProvider,
            IRepeatablePasswordKeyDerivator repeatablePasswordKeyDerivator,
            ISymmetricEncryptor symmetricEncryptor,
            string partitionName,
            byte[] partitionKey
        ) : base(config.Name, partitionName) {
            this.keyStore = keyStore;
            this.serviceProvider = serviceProvider;
            this.repeatablePasswordKeyDerivator = repeatablePasswordKeyDerivator;
            this.symmetricEncryptor = symmetricEncryptor;
            this.dataProtector = serviceProvider.GetDataProtector(DataProtectionPurpose);
            this.partitionKey = partitionKey;
        }

        /// <summary>
        /// size is in bits and goes straight to RSA.Create. Asymmetric creation and import first
        /// require encrypted data-protection storage, then store the key through
        /// completeKeyCreation.
        /// </summary>
        protected override Task<DatabaseKeyParameters> CreateRSAKeyAsync(string name, int size) {
            checkEncryptedDataProtection();

            RSA key = RSA.Create(size);
            var keyParams = completeKeyCreation(key);
            return Task.FromResult(keyParams);
        }

        protected override Task<DatabaseKeyParameters> CreateECKeyAsync(string name, string curveOid) {
            checkEncryptedDataProtection();

            // The curve is looked up from its dotted OID string; the key is then stored like any
            // other asymmetric key.
            var curve = ECCurve.CreateFromOid(new Oid(curveOid));
            var key = ECDsa.Create(curve);
            var keyParams = completeKeyCreation(key);

            return Task.FromResult(keyParams);
        }

        protected override Task<DatabaseKeyParameters> CreateAesKey(string name, int size) {
            // size is in bits: 256 gives a 32-byte buffer filled with random bytes. AES keys have
            // no public part, so completeKeyCreation leaves PublicKey null.
            var rawKey = new byte[size/8];
            using (var rng = RandomNumberGenerator.Create()) {
                rng.GetBytes(rawKey);
            }
            var keyParams = completeKeyCreation(KeyTypes.AES, size, rawKey);
            return Task.FromResult(keyParams);
        }

        protected override Task<DatabaseKeyParameters> ImportAesKeyAsync(string name, byte[] key) {
            // The size is derived from the byte length: a 16-byte key is recorded as 128 bits.
            var keyParams = completeKeyCreation(KeyTypes.AES, key.Length*8, key);
            return Task.FromResult(keyParams);
        }

        /// <summary>
        /// Encrypts with the unwrapped raw key and the caller's IV; the whole plaintext is held in
        /// memory.
        /// </summary>
        protected override Task<byte[]> EncryptAesAsync(DatabaseKeyParameters keyParams, byte[] plaintext, byte[] iv) {
            byte[] privateKey = unprotectPrivateKey(keyParams);
            using (var plaintextStream = new MemoryStream(plaintext))
            using (var ciphertextStream = new MemoryStream()) {
                CryptoUtil.EncryptAes(plaintextStream, privateKey, iv, ciphertextStream);
                return Task.FromResult(ciphertextStream.ToArray());
            }
        }

        protected override Task<byte[]> DecryptAesAsync(DatabaseKeyParameters keyParams, byte[] ciphertext, byte[] iv) {
            byte[] privateKey = unprotectPrivateKey(keyParams);
            using (var ciphertextStream = new MemoryStream(ciphertext))
            using (var plaintextStream = new MemoryStream()) {
                CryptoUtil.DecryptAes(ciphertextStream, privateKey, iv, plaintextStream);
                return Task.FromResult(plaintextStream.ToArray());
            }
        }

        /// <summary>
        /// Stores an existing asymmetric key by exporting its private part and wrapping it the same
        /// way as a generated one.
        /// </summary>
        protected override Task<DatabaseKeyParameters> ImportKeyAsync(string name, AsymmetricAlgorithm csp) {
            checkEncryptedDataProtection();

            var keyParams = completeKeyCreation(csp);
            return Task.FromResult(keyParams);
        }

        /// <summary>
        /// Throws unless an EncryptedDataProtection service is registered, because, as the message
        /// says, the data protector's own keys must be stored encrypted before private keys are
        /// wrapped with them.
        /// </summary>
        private void checkEncryptedDataProtection() {
            if (serviceProvider.GetService<EncryptedDataProtection>() == null) {
                throw new InvalidOperationException("Cannot generate a key on the database key store because data protection keys are stored unencrypted");
            }
        }

        /// <summary>
        /// The key type and size come from the public key; the private part is exported in encoded
        /// form for wrapping.
        /// </summary>
        private DatabaseKeyParameters completeKeyCreation(AsymmetricAlgorithm csp) {
            var publicKey = PublicKey.GetInstance(csp);
            var privateKey = PrivateKey.GetInstance(csp);
            return completeKeyCreation(publicKey.Algorithm.ToKeyType(), publicKey.KeySize, privateKey.Export(), publicKey.GetEncodedValue());
        }

        /// <summary>
        /// Wraps privateKeyEncoded in up to two layers: encryption under the partition key, skipped
        /// when partitionKey is null on the root connection, then data protection.
        /// unprotectPrivateKey removes them in the reverse order.
        /// </summary>
        private DatabaseKeyParameters completeKeyCreation(KeyTypes keyType, int keySize, byte[] privateKeyEncoded, byte[] publicKeyEncoded = null) {
            var keyParams = new DatabaseKeyParameters {
                KeyInfo = new KeyInfo { Type = keyType, Size = keySize },
                PublicKey = publicKeyEncoded,
            };

            var privateKeyEncodedToProtect = partitionKey == null ? privateKeyEncoded : symmetricEncryptor.Encrypt(privateKeyEncoded, partitionKey);
            keyParams.EncryptedPrivateKey = dataProtector.Protect(privateKeyEncodedToProtect);

            return keyParams;
        }

        /// <summary>
        /// Removes data protection first, then the partition-key layer if this connection has a
        /// partition key. A key stored under a different partition key cannot be decrypted here.
        /// </summary>
        private byte[] unprotectPrivateKey(DatabaseKeyParameters keyParams) {
            var privateKey = dataProtector.Unprotect(keyParams.EncryptedPrivateKey);
            if (partitionKey != null) {
                return symmetricEncryptor.Decrypt(privateKey, partitionKey);
            }
            return privateKey;
        }

        protected override async Task<KeyInfo> GetKeyInfoAsync(DatabaseKeyParameters keyParams) {
            // Uses the stored KeyInfo when present and falls back to the base class otherwise.
            return keyParams.KeyInfo ?? (await base.GetKeyInfoAsync(keyParams));
        }

        protected override Task<PublicKey> GetPublicKeyAsync(DatabaseKeyParameters keyParams) {
            return Task.FromResult(getPublicKey(keyParams));
        }
        private PublicKey getPublicKey(DatabaseKeyParameters keyParams) {
            // Decodes the stored public key encoding; AES parameters have none.
            return PublicKey.Decode(keyParams.PublicKey);
        }

        protected override Task<byte[]> SignHashAsync(DatabaseKeyParameters keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, CancellationToken _) {
            // Unwraps the private key on every call and signs the given hash; the cancellation
            // token is not consulted.
            byte[] privateKey = unprotectPrivateKey(keyParams);
            byte[] signature = signHash(privateKey, hash, hashAlgorithm);
            return Task.FromResult(signature);
        }

        /// <summary>
        /// Path for keys wrapped under a PIN-derived key recorded in the key's own
        /// PinKeyDerivationParams instead of under the partition key. The PIN is checked by
        /// rederivation, then data protection is removed and the PIN-derived key decrypts the inner
        /// layer. A key with no derivation params is rejected before any PIN check.
        /// </summary>
        protected override Task<byte[]> SignHashAsync(DatabaseKeyParameters keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, string legacyPin, CancellationToken _) {
            if (keyParams.PinKeyDerivationParams == null) {
                throw new InvalidOperationException("The given key is not PIN protected");
            }

            byte[] keyEncryptionKey;
            if (!repeatablePasswordKeyDerivator.TryRederiveKey(legacyPin, keyParams.PinKeyDerivationParams, out keyEncryptionKey)) {
                throw new KeyStoreIncorrectPinException(KeyStoreName);
            }
            byte[] protectedKey = dataProtector.Unprotect(keyParams.EncryptedPrivateKey);
            byte[] privateKey = symmetricEncryptor.Decrypt(protectedKey, keyEncryptionKey);
            byte[] signature = signHash(privateKey, hash, hashAlgorithm);
            return Task.FromResult(signature);
        }

        /// <summary>
        /// Decodes the private key, gets a signature provider for the digest that matches
        /// hashAlgorithm, and signs the given hash as is, without hashing it again.
        /// </summary>
        private byte[] signHash(byte[] privateKeyEncoded, byte[] hash, HashAlgorithmName hashAlgorithm) {
            var privateKey = PrivateKey.Decode(privateKeyEncoded);
            var signer = privateKey.GetSignatureCsp(DigestAlgorithm.GetInstanceByHashAlgorithmName(hashAlgorithm));
            return signer.SignHash(hash);
        }

        protected override Task<byte[]> DecryptAsync(DatabaseKeyParameters keyParams, CipherAlgorithmAndValueModel cipher, CancellationToken _) {
            byte[] privateKey = unprotectPrivateKey(keyParams);
            byte[] plaintext = decrypt(privateKey, cipher);
            return Task.FromResult(plaintext);
        }

        /// <summary>
        /// Same PIN-based unwrapping as the PIN overload of SignHashAsync, ending in decryption
        /// instead of signing.
        /// </summary>
        protected override Task<byte[]> DecryptAsync(DatabaseKeyParameters keyParams, CipherAlgorithmAndValueModel cipher, string legacyPin, CancellationToken _) {
            if (keyParams.PinKeyDerivationParams == null) {
                throw new InvalidOperationException("The given key is not PIN protected");
            }

            byte[] keyEncryptionKey;
            if (!repeatablePasswordKeyDerivator.TryRederiveKey(legacyPin, keyParams.PinKeyDerivationParams, out keyEncryptionKey)) {
                throw new KeyStoreIncorrectPinException(KeyStoreName);
            }
            var protectedKey = dataProtector.Unprotect(keyParams.EncryptedPrivateKey);
            var privateKey = symmetricEncryptor.Decrypt(protectedKey, keyEncryptionKey);
            var plaintext = decrypt(privateKey, cipher);
            return Task.FromResult(plaintext);
        }

        /// <summary>
        /// CryptoUtil maps cipher.Algorithm to encryption parameters, and the decoded private key
        /// decrypts cipher.Value with them.
        /// </summary>
        private static byte[] decrypt(byte[] privateKeyEncoded, CipherAlgorithmAndValueModel cipher) {
            var privateKey = PrivateKey.Decode(privateKeyEncoded);
            var cipherer = privateKey.GetEncryptionCsp();
            var encParams = CryptoUtil.GetEncryptionParameters(cipher.Algorithm);
            return cipherer.Decrypt(cipher.Value, encParams);
        }

        /// <summary>
        /// The token is the partition key protected under the auth-token purpose and
        /// base64-encoded, which ConnectPartitionToken reverses. A root connection has no partition
        /// key and throws. The proposed lifetime is returned unchanged.
        /// </summary>
        public override Task<(string value, TimeSpan lifetime)> IssueAuthenticationTokenAsync(TimeSpan proposedLifetime) {
            var protectedToken = getAuthTokenProtector().Protect(partitionKey ?? throw new InvalidOperationException());
            var tokenString = Convert.ToBase64String(protectedToken);
            return Task.FromResult((tokenString, proposedLifetime));
        }

        /// <summary>
        /// Adds a random 32-byte seed under a new GUID name and writes the state back into
        /// partitionInfo.ProtectedState. From then on, a PIN-only connection to this partition
        /// throws KeyStoreOtpRequiredException.
        /// </summary>
        public override Task<(string otpSeedName, byte[] seedValue)> GenerateOtpSeedAsync(IKeyStorePartitionInfo partitionInfo, int stepSeconds) {
            var partitionState = PartitionState.Deserialize(partitionInfo.ProtectedState);
            string otpSeedName = Guid.NewGuid().ToString();
            var otpSeed = new byte[OtpSeedLength];
            randomNumberGenerator.Value.GetBytes(otpSeed);
            partitionState.OtpSeeds.Add(otpSeedName, otpSeed);
            partitionInfo.ProtectedState = partitionState.Serialize();
            return Task.FromResult((otpSeedName, otpSeed));
        }

        /// <summary>
        /// Re-encrypts this connection's partition key under a key derived from newPin with fresh
        /// derivation params. Keys already wrapped with the partition key stay readable because the
        /// partition key itself does not change.
        /// </summary>
        public override Task ChangePinAsync(IKeyStorePartitionInfo partitionInfo, string oldPin, string newPin) {
            var partitionState = PartitionState.Deserialize(partitionInfo.ProtectedState);
            keyStore.protectPartitionKey(partitionState, partitionKey, newPin);
            partitionInfo.ProtectedState = partitionState.Serialize();
            return Task.CompletedTask;
        }

        protected override Task DeleteKeyAsync(DatabaseKeyParameters keyParams) {
            // Only the wrapped private key is dropped; KeyInfo and PublicKey remain on the
            // parameters.
            keyParams.EncryptedPrivateKey = null;
            return Task.CompletedTask;
        }

        private IDataProtector getAuthTokenProtector() {
            return getAuthTokenProtector(serviceProvider);
        }
        private static IDataProtector getAuthTokenProtector(IServiceProvider serviceProvider) {
            return serviceProvider.GetDataProtector(AuthTokenDataProtectionPurpose);
        }
    }

    private readonly IServiceProvider serviceProvider;
    private readonly IRepeatablePasswordKeyDerivator repeatablePasswordKeyDerivator;
    private readonly ISymmetricEncryptor symmetricEncryptor;
    /// <summary>
    /// Source of the random bytes for new partition keys.
    /// </summary>
    private readonly Lazy<RandomNumberGenerator> randomNumberGenerator = new Lazy<RandomNumberGenerator>(() => RandomNumberGenerator.Create());

    public DatabaseKeyStore(
        IServiceProvider serviceProvider,
        IRepeatablePasswordKeyDerivator repeatablePasswordKeyDerivator,
        ISymmetricEncryptor symmetricEncryptor
    ) {
        this.serviceProvider = serviceProvider;
        this.repeatablePasswordKeyDerivator = repeatablePasswordKeyDerivator;
        this.symmetricEncryptor = symmetricEncryptor;
    }

    public override bool SupportsPartitioning => true;
    public override bool SupportsKeyDeletion => true;
    public override bool SupportsPartitionDeletion => true;
    public override bool SupportsAes => true;

    /// <summary>
    /// TOTP settings are SHA-256 and 8-digit codes; ConnectPartitionPinOtpAsync verifies with the
    /// same hash mode and code size.
    /// </summary>
    public override HashAlgorithmName OtpDigestAlgorithm => HashAlgorithmName.SHA256;
    public override int OtpCodeSize => 8;

    /// <summary>
    /// The root connection has neither a partition name nor a partition key, so its keys are only
    /// data-protected and it cannot issue authentication tokens.
    /// </summary>
    public override Task<IKeyStoreCsp> ConnectRootAsync() {
        return Task.FromResult<IKeyStoreCsp>(new DatabaseKeyStoreCsp(
            this,
            Config,
            serviceProvider,
            repeatablePasswordKeyDerivator,
            symmetricEncryptor,
            null,
            null
        ));
    }

    /// <summary>
    /// A partition with any OTP seed is refused before the PIN is checked, unless bypassOtp is set.
    /// A wrong PIN throws KeyStoreIncorrectPinException from getPartitionKey.
    /// </summary>
    public override Task<IKeyStoreCsp> ConnectPartitionPinAsync(IKeyStorePartitionInfo partitionInfo, string pin, bool bypassOtp = false, bool isLastAttempt = false) {
        var partitionState = PartitionState.Deserialize(partitionInfo.ProtectedState);
        if (!bypassOtp && partitionState.OtpSeeds != null && partitionState.OtpSeeds.Any()) {
            throw new KeyStoreOtpRequiredException($"The key store {Name}'s partition {partitionInfo.Name} requires PIN and OTP for authentication, but only a PIN was provided", Name);
        }
        var partitionKey = getPartitionKey(partitionState, pin);

        var csp = new DatabaseKeyStoreCsp(
            this,
            Config,
            serviceProvider,
            repeatablePasswordKeyDerivator,
            symmetricEncryptor,
            partitionInfo.Name,
            partitionKey
        );
        return Task.FromResult<IKeyStoreCsp>(csp);
    }

    /// <summary>
    /// Checks run in order: the named seed must exist, then the PIN must unwrap the partition key,
    /// then the TOTP code is verified. A wrong PIN is therefore reported even when the OTP value is
    /// also wrong.
    /// </summary>
    public override Task<IKeyStoreCsp> ConnectPartitionPinOtpAsync(IKeyStorePartitionInfo partitionInfo, string pin, string otpSeedName, string otpValue, int stepSeconds, int verificationWindow, bool isLastAttempt = false) {
        var partitionState = PartitionState.Deserialize(partitionInfo.ProtectedState);
        if (partitionState.OtpSeeds == null || !partitionState.OtpSeeds.TryGetValue(otpSeedName, out var otpSeed)) {
            throw new KeyStoreNoSuchOtpSeedException($"The key store {Name}'s partition {partitionInfo.Name} does not have a seed by name {otpSeedName}", Name);
        }
        var partitionKey = getPartitionKey(partitionState, pin);

        var otpVerifier = new Totp(otpSeed, stepSeconds, OtpNet.OtpHashMode.Sha256, OtpCodeSize);
        // The window is symmetric: with verificationWindow 1 and stepSeconds 30, codes for the
        // previous, current and next 30-second step are accepted.
        if (!otpVerifier.VerifyTotp(otpValue, out _, new VerificationWindow(verificationWindow, verificationWindow))) {
            throw new KeyStoreIncorrectOtpValueException(Name);
        }

        var csp = new DatabaseKeyStoreCsp(
            this,
            Config,
            serviceProvider,
            repeatablePasswordKeyDerivator,
            symmetricEncryptor,
            partitionInfo.Name,
            partitionKey
        );
        return Task.FromResult<IKeyStoreCsp>(csp);
    }

    /// <summary>
    /// Rederives the PIN key from the stored params; if that fails the PIN is wrong, otherwise the
    /// key decrypts ProtectedKey into the raw partition key.
    /// </summary>
    private byte[] getPartitionKey(PartitionState partitionState, string pin) {
        if (!repeatablePasswordKeyDerivator.TryRederiveKey(pin, partitionState.PinKeyDerivationParams, out var pinKey)) {
            throw new KeyStoreIncorrectPinException(Name);
        }
        return symmetricEncryptor.Decrypt(partitionState.ProtectedKey, pinKey);
    }

    public override Task<IKeyStoreCsp> ConnectPartitionTokenAsync(IKeyStorePartitionInfo partitionInfo, string token) {
        return Task.FromResult<IKeyStoreCsp>(DatabaseKeyStoreCsp.ConnectPartitionToken(
            this,
            Config,
            serviceProvider,
            repeatablePasswordKeyDerivator,
            symmetricEncryptor,
            partitionInfo.Name,
            token
        ));
    }

    /// <summary>
    /// A new partition gets a random GUID name, 32 random bytes as its key and an empty seed set,
    /// and the key is then wrapped under the PIN. Nothing is persisted here; the returned info
    /// carries the serialized state.
    /// </summary>
    public override Task<IKeyStorePartitionInfo> CreatePartitionAsync(string pin) {
        string partitionName = Guid.NewGuid().ToString();
        var partitionKey = new byte[PartitionKeyLength];
        randomNumberGenerator.Value.GetBytes(partitionKey);
        var partitionState = new PartitionState {
            OtpSeeds = new Dictionary<string, byte[]>(),
        };
        protectPartitionKey(partitionState, partitionKey, pin);
        var info = new KeyStorePartitionInfo(partitionName, partitionState.Serialize());
        return Task.FromResult<IKeyStorePartitionInfo>(info);
    }

    /// <summary>
    /// Derives a fresh 32-byte key from the PIN and encrypts the partition key with it. It stores
    /// both the encrypted key and the params that getPartitionKey needs to rederive the same key
    /// from the same PIN.
    /// </summary>
    private void protectPartitionKey(PartitionState partitionState, byte[] partitionKey, string pin) {
        var keyEncryptionKey = repeatablePasswordKeyDerivator.DeriveKey(pin, PartitionKeyLength);
        byte[] protectedKey = symmetricEncryptor.Encrypt(partitionKey, keyEncryptionKey.Key);
        partitionState.PinKeyDerivationParams = keyEncryptionKey.KeyDerivationParams;
        partitionState.ProtectedKey = protectedKey;
    }

    /// <summary>
    /// Clears the derivation params, the seeds and the wrapped key, then writes the state back, so
    /// the state no longer holds the partition key in any form.
    /// </summary>
    public override Task DeletePartitionAsync(IKeyStorePartitionInfo partitionInfo) {
        var partitionState = PartitionState.Deserialize(partitionInfo.ProtectedState);
        partitionState.PinKeyDerivationParams = null;
        partitionState.OtpSeeds.Clear();
        partitionState.ProtectedKey = null;
        partitionInfo.ProtectedState = partitionState.Serialize();
        return Task.CompletedTask;
    }
}
#pragma warning restore 618
