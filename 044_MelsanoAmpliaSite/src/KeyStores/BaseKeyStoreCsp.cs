/*
 * Adapts the untyped key-store interface to a subclass that works on one concrete parameter type.
 * Each public or explicitly implemented member converts the incoming KeyStoreParameters with
 * CastKeyParameters and forwards it to a protected overload typed on TKeyParams. Subclasses must
 * supply RSA key creation, public key retrieval and PIN-less hash signing. The other key
 * operations and the token, OTP seed and PIN change members throw NotSupportedException unless
 * overridden. Signing and decryption pick the PIN-less or the legacy-PIN overload depending on
 * whether a legacy PIN was passed.
 */
using System;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Localization;

using Melsano.Amplia.Api.Keys;
using Melsano.Pki;

namespace Melsano.Amplia.Site.KeyStores
{
    /// <summary>
    /// Base class for <see cref="IKeyStoreCsp"/> implementations.
    /// </summary>
    /// <typeparam name="TKeyParams">Type of the implementation of <see cref="KeyStoreParameters"/> this csp supports</typeparam>
    public abstract class BaseKeyStoreCsp<TKeyParams> : IKeyStoreCsp
        where TKeyParams : KeyStoreParameters
    {
        /// <summary>
        /// Creates an RSA key of the given bit size under the given name and returns the parameters
        /// that locate it afterwards.
        /// </summary>
        protected abstract Task<TKeyParams> CreateRSAKeyAsync(string name, int size);

        /// <summary>
        /// Also backs the default GetKeyInfoAsync, so key type and size come from this call unless
        /// that method is overridden.
        /// </summary>
        protected abstract Task<PublicKey> GetPublicKeyAsync(TKeyParams keyParams);

        /// <summary>
        /// The PIN-less signing path, chosen by the public SignHashAsync whenever legacyPin is null
        /// or empty.
        /// </summary>
        protected abstract Task<byte[]> SignHashAsync(TKeyParams keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, CancellationToken cancellationToken);

        public string Partition { get; private set; }

        /// <summary>
        /// True when the instance was constructed with a null or empty partition, which is the
        /// default of the constructor.
        /// </summary>
        protected bool IsRootPartition => string.IsNullOrEmpty(Partition);

        public BaseKeyStoreCsp(string keyStoreName, string partition = null)
        {
            KeyStoreName = keyStoreName;
            Partition = partition;
        }

        protected readonly string KeyStoreName;

        /// <summary>
        /// Optional operations throw NotSupportedException, so a caller going through the interface
        /// gets that exception for any capability the subclass does not override.
        /// </summary>
        protected virtual Task<TKeyParams> CreateECKeyAsync(string name, string curveOid) => throw new NotSupportedException();

        protected virtual Task<TKeyParams> ImportKeyAsync(string name, AsymmetricAlgorithm csp) => throw new NotSupportedException();

        protected virtual Task<TKeyParams> CreateAesKey(string name, int size) => throw new NotSupportedException();

        protected virtual Task<TKeyParams> ImportAesKeyAsync(string name, byte[] key) => throw new NotSupportedException();

        protected virtual Task<byte[]> EncryptAesAsync(TKeyParams keyParams, byte[] plaintext, byte[] iv) => throw new NotSupportedException();

        protected virtual Task<byte[]> DecryptAesAsync(TKeyParams keyParams, byte[] ciphertext, byte[] iv) => throw new NotSupportedException();

        /// <summary>
        /// Costs one GetPublicKeyAsync call and maps the public key's algorithm to a key type and
        /// its size to the key length.
        /// </summary>
        protected virtual async Task<KeyInfo> GetKeyInfoAsync(TKeyParams keyParams)
        {
            var publicKey = await GetPublicKeyAsync(keyParams);
            return new KeyInfo(publicKey.Algorithm.ToKeyType(), publicKey.KeySize);
        }

        /// <summary>
        /// Chosen by the public SignHashAsync only when a non-empty legacy PIN is supplied.
        /// </summary>
        protected virtual Task<byte[]> SignHashAsync(TKeyParams keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, string legacyPin, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        protected virtual Task<byte[]> DecryptAsync(TKeyParams keyParams, CipherAlgorithmAndValueModel cipher, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        protected virtual Task<byte[]> DecryptAsync(TKeyParams keyParams, CipherAlgorithmAndValueModel cipher, string legacyPin, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        protected virtual Task DeleteKeyAsync(TKeyParams keyParams) => throw new NotSupportedException();

        public virtual Task<(string value, TimeSpan lifetime)> IssueAuthenticationTokenAsync(TimeSpan proposedLifetime) => throw new NotSupportedException();

        public virtual Task<(string otpSeedName, byte[] seedValue)> GenerateOtpSeedAsync(IKeyStorePartitionInfo partitionInfo, int stepSeconds) => throw new NotSupportedException();

        public virtual Task ChangePinAsync(IKeyStorePartitionInfo partitionInfo, string oldPin, string newPin) => throw new NotSupportedException();

        #region IKeyStoreCsp members and related
        /// <summary>
        /// A parameter object of the wrong type fails in CastKeyParameters before any call reaches
        /// the store.
        /// </summary>
        public async Task<KeyInfo> GetKeyInfoAsync(KeyStoreParameters keyParams) => await GetKeyInfoAsync(CastKeyParameters(keyParams));

        public async Task<PublicKey> GetPublicKeyAsync(KeyStoreParameters keyParams) => await GetPublicKeyAsync(CastKeyParameters(keyParams));

        /// <summary>
        /// Virtual, so a subclass can override either this untyped overload or the typed one below.
        /// </summary>
        public virtual async Task<KeyStoreParameters> NormalizeParametersAsync(KeyStoreParameters keyParams) => await NormalizeParametersAsync(CastKeyParameters(keyParams));

        /// <summary>
        /// Normalize parameters before triggering a real search in the key store.
        /// </summary>
        /// <param name="keyParams"></param>
        /// <returns></returns>
        protected virtual Task<TKeyParams> NormalizeParametersAsync(TKeyParams keyParams) => Task.FromResult(keyParams);

        /// <summary>
        /// Null and empty PINs are handled the same way: for example, a legacyPin of "" selects the
        /// PIN-less overload, so an empty PIN is never passed to the store.
        /// </summary>
        public async Task<byte[]> SignHashAsync(KeyStoreParameters keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, string legacyPin, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(legacyPin))
                return await SignHashAsync(CastKeyParameters(keyParams), hash, hashAlgorithm, cancellationToken);

            return await SignHashAsync(CastKeyParameters(keyParams), hash, hashAlgorithm, legacyPin, cancellationToken);
        }

        /// <summary>
        /// Uses the same PIN rule as SignHashAsync: a null or empty PIN selects the overload
        /// without it.
        /// </summary>
        public async Task<byte[]> DecryptAsync(KeyStoreParameters keyParams, CipherAlgorithmAndValueModel cipher, string legacyPin, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(legacyPin))
                return await DecryptAsync(CastKeyParameters(keyParams), cipher, cancellationToken);

            return await DecryptAsync(CastKeyParameters(keyParams), cipher, legacyPin, cancellationToken);
        }

        public async Task DeleteKeyAsync(KeyStoreParameters keyParams) => await DeleteKeyAsync(CastKeyParameters(keyParams));

        /// <summary>
        /// Accepts TKeyParams or any subclass of it. Any other parameter type throws
        /// BadKeyStoreParametersException, naming the store and the parameter's Type.
        /// </summary>
        protected virtual TKeyParams CastKeyParameters(KeyStoreParameters keyParams)
        {
            if (keyParams is not TKeyParams)
                throw new BadKeyStoreParametersException($"The key store {KeyStoreName} does not support keys of type {keyParams.Type}", KeyStoreName, keyParams);

            return (TKeyParams)keyParams;
        }


        /// <summary>
        /// These explicit interface members widen the typed result to KeyStoreParameters. Creation
        /// and import receive no existing parameters, so only the AES encrypt and decrypt members
        /// cast.
        /// </summary>
        async Task<KeyStoreParameters> IKeyStoreCsp.CreateRSAKeyAsync(string name, int size) => await CreateRSAKeyAsync(name, size);

        async Task<KeyStoreParameters> IKeyStoreCsp.CreateECKeyAsync(string name, string curveOid) => await CreateECKeyAsync(name, curveOid);

        async Task<KeyStoreParameters> IKeyStoreCsp.CreateAesKey(string name, int size) => await CreateAesKey(name, size);

        async Task<KeyStoreParameters> IKeyStoreCsp.ImportAesKeyAsync(string name, byte[] key) => await ImportAesKeyAsync(name, key);

        async Task<byte[]> IKeyStoreCsp.EncryptAesAsync(KeyStoreParameters keyParams, byte[] plaintext, byte[] iv) => await EncryptAesAsync(CastKeyParameters(keyParams), plaintext, iv);

        async Task<byte[]> IKeyStoreCsp.DecryptAesAsync(KeyStoreParameters keyParams, byte[] ciphertext, byte[] iv) => await DecryptAesAsync(CastKeyParameters(keyParams), ciphertext, iv);

        async Task<KeyStoreParameters> IKeyStoreCsp.ImportKeyAsync(string name, AsymmetricAlgorithm csp) => await ImportKeyAsync(name, csp);
        #endregion

        /// <summary>
        /// Holds nothing to release at this level. Subclasses that own resources override it.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
