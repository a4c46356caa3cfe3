/*
 * Connects the key store to PKCS #11 tokens, generating, importing and using AES and RSA keys on
 * the device. Every call to Pkcs11KeyStoreCsp first enters a Pkcs11SynchronizationContext from the
 * shared Pkcs11Synchronizer, which waits on a one-slot semaphore per module and then loads the
 * module's token store. The CSP then picks a token from the config and finds the key by ID or
 * label before calling the token. Disposing the context closes the token store and releases the
 * semaphore, so operations against the same module are serialized across all CSP instances that
 * share the synchronizer.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki.Pkcs11;
using Melsano.Pki;
using Melsano.Pki.Stores;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

#nullable enable

using ILogger = Microsoft.Extensions.Logging.ILogger;
namespace Melsano.Amplia.Site.KeyStores
{
	/// <summary>
	/// getKey searches by Id first and uses Label only when Id is absent. KeyInfo caches type and
	/// size so that GetKeyInfoAsync can skip the token.
	/// </summary>
	public class Pkcs11KeyParameters : KeyStoreParameters
	{
		public override KeyStoreTypes Type => KeyStoreTypes.Pkcs11;

		public KeyInfo? KeyInfo { get; set; }

		public byte[]? Id { get; set; }

		public string? Label { get; set; }

		/// <summary>
		/// An empty array counts as no ID, so lookup falls through to the label.
		/// </summary>
		public bool HasId() => Id != null && Id.Length != 0;

		public bool HasLabel() => Label != null && Label.Length != 0;
	}

	public class Pkcs11KeyStoreConfig : KeyStoreConfig
    {
        public override KeyStoreTypes Type => KeyStoreTypes.Pkcs11;

        /// <summary>
        /// Module is passed to Pkcs11TokenStore.Load and also keys the per-module semaphore. Code
        /// reads it with a null-forgiving operator, so it has to be set.
        /// </summary>
        public string? Module { get; set; }

        public string? Pin { get; set; }

        /// <summary>
        /// Token selection tries TokenSerialNumber first, then TokenLabel, then the first token
        /// found.
        /// </summary>
        public string? TokenSerialNumber { get; set; }

        public string? TokenLabel { get; set; }

        /// <summary>
        /// This applies only to key labels; token labels are always compared with exact ordinal
        /// equality.
        /// </summary>
        public bool IgnoreCaseOnLabelMatching { get; set; }


        public Pkcs11KeyStoreConfig(string name) : base(name)
        {

        }
    }

    public class Pkcs11KeyStore : BaseKeyStore<Pkcs11KeyStoreConfig>
    {
        private readonly Pkcs11Synchronizer pkcs11Synchronizer;

        public Pkcs11KeyStore(Pkcs11Synchronizer pkcs11Synchronizer)
        {
            this.pkcs11Synchronizer = pkcs11Synchronizer;
        }

        public override bool SupportsAes => true;

        public override Task<IKeyStoreCsp> ConnectRootAsync()
        {
            // Each call builds a new CSP, but all of them share the injected synchronizer, so
            // module locking spans them.
            return Task.FromResult<IKeyStoreCsp>(new Pkcs11KeyStoreCsp(Config, pkcs11Synchronizer));
        }
    }

    public class Pkcs11Synchronizer
    {
        private readonly ILogger<Pkcs11Synchronizer> logger;
        private readonly IOptions<AmpliaConfig> ampliaConfig;
        /// <summary>
        /// Holds one semaphore per module string: different modules can run in parallel, while
        /// calls to the same module wait in turn. Entries are never removed.
        /// </summary>
        private readonly ConcurrentDictionary<string, SemaphoreSlim> semaphores = new ConcurrentDictionary<string, SemaphoreSlim>();

        public Pkcs11Synchronizer(
            ILogger<Pkcs11Synchronizer> logger,
            IOptions<AmpliaConfig> ampliaConfig
        )
        {
            this.logger = logger;
            this.ampliaConfig = ampliaConfig;
        }

        public async Task<Pkcs11SynchronizationContext> EnterContextAsync(Pkcs11KeyStoreConfig config)
        {
            var semaphore = semaphores.GetOrAdd(config.Module!, _ => new SemaphoreSlim(1, 1));

            logger.LogDebug("Waiting to enter synchronization context for module {Module}", config.Module);
            var enterSw = Stopwatch.StartNew();
            // The timeout comes from AmpliaConfig. WaitAsync returns false on timeout instead of
            // throwing, and that result is turned into a TimeoutException here.
            var entered = await semaphore.WaitAsync(ampliaConfig.Value.Pkcs11EnterContextTimeout);
            if (!entered)
            {
                throw new TimeoutException($"Timed out while synchronizing context for module {config.Module} after {ampliaConfig.Value.Pkcs11EnterContextTimeout}");
            }
            logger.LogInformation("Entered synchronization context for module {Module} in {ElapsedMilliseconds} ms", config.Module, enterSw.ElapsedMilliseconds);

            var sw = Stopwatch.StartNew();
            // On success, the held semaphore slot passes to the returned context, and the caller
            // must dispose it to release the slot. If loading fails, no context exists, so the
            // catch releases the slot before rethrowing.
            try
            {
                var tokenStore = Pkcs11TokenStore.Load(
                    config.Module!,
                    new StaticLoginProvider(config.Pin ?? "")
                );
                var context = new Pkcs11SynchronizationContext(semaphore, tokenStore, config.Module!, logger);
                logger.LogInformation("Loaded synchronization context for module {Module} in {ElapsedMilliseconds} ms", config.Module, sw.ElapsedMilliseconds);
                return context;
            }
            catch (Exception ex)
            {
                logger.LogInformation(ex, "Failed to load synchronization context for module {Module} in {ElapsedMilliseconds} ms", config.Module, sw.ElapsedMilliseconds);
                semaphore.Release();
                throw;
            }
        }
    }

    /// <summary>
    /// Owns one slot of the module semaphore from creation until Dispose, which has to run once per
    /// context. Token is filled in afterward by the CSP.
    /// </summary>
    public class Pkcs11SynchronizationContext : IDisposable
    {
        private readonly SemaphoreSlim semaphore;
        private readonly string module;
        private readonly ILogger logger;
        /// <summary>
        /// Measures how long the slot was held; the time is logged on release.
        /// </summary>
        private readonly Stopwatch sw;

        public Pkcs11TokenStore TokenStore { get; }

        public Pkcs11Token Token { get; set; } = null!;

        public Pkcs11SynchronizationContext(
            SemaphoreSlim semaphore,
            Pkcs11TokenStore tokenStore,
            string module,
            ILogger logger
        )
        {
            this.semaphore = semaphore;
            TokenStore = tokenStore;
            this.module = module;
            this.logger = logger;
            sw = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            // The finally block releases the slot even if closing the token store throws, so other
            // callers are not left waiting until their timeout.
            try
            {
                TokenStore.Dispose();
            }
            finally
            {
                semaphore.Release();
            }
            logger.LogInformation("Released synchronization context for module {Module} in {ElapsedMilliseconds} ms", module, sw.ElapsedMilliseconds);
        }
    }

    public class Pkcs11KeyStoreCsp : BaseKeyStoreCsp<Pkcs11KeyParameters>
    {
        private readonly Pkcs11KeyStoreConfig config;
        private readonly Pkcs11Synchronizer pkcs11Synchronizer;

        public Pkcs11KeyStoreCsp(Pkcs11KeyStoreConfig config, Pkcs11Synchronizer pkcs11Synchronizer) : base(config.Name)
        {
            this.config = config;
            this.pkcs11Synchronizer = pkcs11Synchronizer;
        }

        protected override async Task<Pkcs11KeyParameters> CreateAesKey(string name, int size)
        {
            using var context = await enterContextAndGetTokenAsync();

            // The device's mechanism list is checked before generation, so an unsupported device
            // fails with an ApiException instead of a token error.
            if (!context.Token.Mechanisms.AesGenerateKey)
                throw new ApiException(ErrorCodes.InternalError, "This PKCS #11 device does not support AES key generation");

            var key = context.Token.GenerateAesKey(size, name);

            return new Pkcs11KeyParameters
            {
                Id = key.Id,
                Label = key.Label,
                KeyInfo = new KeyInfo(KeyTypes.AES, size)
            };
        }

        protected override async Task<Pkcs11KeyParameters> ImportAesKeyAsync(string name, byte[] key)
        {
            using var context = await enterContextAndGetTokenAsync();

            // Importing is gated on the same AesGenerateKey mechanism flag as generation.
            if (!context.Token.Mechanisms.AesGenerateKey)
                throw new ApiException(ErrorCodes.InternalError, "This PKCS #11 device does not support AES key importing");

            var importedKey = context.Token.ImportAesKey(key, name);

            return new Pkcs11KeyParameters
            {
                Id = importedKey.Id,
                Label = importedKey.Label,
                KeyInfo = new KeyInfo(KeyTypes.AES, key.Length * 8)
            };
        }

        protected override async Task<byte[]> EncryptAesAsync(Pkcs11KeyParameters keyParams, byte[] plaintext, byte[] iv)
        {
            using var context = await enterContextAndGetTokenAsync();

            if (!context.Token.Mechanisms.AesEncryptDecrypt)
                throw new ApiException(ErrorCodes.InternalError, "This PKCS #11 device does not support AES encryption");

            var key = getAesKey(context, keyParams);

            // The token performs the encryption with the caller's IV; the key object is looked up
            // again on every call.
            return context.Token.EncryptAes(key, iv: iv, plaintext: plaintext);
        }

        protected override async Task<byte[]> DecryptAesAsync(Pkcs11KeyParameters keyParams, byte[] ciphertext, byte[] iv)
        {
            using var context = await enterContextAndGetTokenAsync();

            if (!context.Token.Mechanisms.AesEncryptDecrypt)
                throw new ApiException(ErrorCodes.InternalError, "This PKCS #11 device does not support AES decryption");

            var key = getAesKey(context, keyParams);

            return context.Token.DecryptAes(key, iv: iv, ciphertext: ciphertext);
        }

        protected override async Task<Pkcs11KeyParameters> CreateRSAKeyAsync(string name, int size)
        {
            using var context = await enterContextAndGetTokenAsync();

            // Only RSA pairs are generated here, and the returned Id and Label come from the
            // private key object.
            var privateKey = context.Token.GenerateRsaKeyPairObject(size, name);

            return new Pkcs11KeyParameters
            {
                Id = privateKey.Id,
                Label = privateKey.Label,
                KeyInfo = new KeyInfo(KeyTypes.RSA, size)
            };
        }

        protected override async Task<KeyInfo?> GetKeyInfoAsync(Pkcs11KeyParameters keyParams)
        {
            // The stored KeyInfo avoids opening the token; only parameters without it fall back to
            // the base lookup.
            return keyParams.KeyInfo ?? await base.GetKeyInfoAsync(keyParams);
        }

        protected override async Task<PublicKey> GetPublicKeyAsync(Pkcs11KeyParameters keyParams)
        {
            using var context = await enterContextAndGetTokenAsync();

            // Public parameters come from the private key object, so this path handles only RSA
            // keys.
            var privateKey = getRsaPrivateKey(context, keyParams);

            return new RSAPublicKey(privateKey.PublicParameters);
        }

        protected override async Task<byte[]> SignHashAsync(Pkcs11KeyParameters keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, CancellationToken _)
        {
            using var context = await enterContextAndGetTokenAsync();

            var privateKey = getRsaPrivateKey(context, keyParams);

            // The hash is signed as given; only SHA-256 and SHA-512 are mapped to a digest
            // algorithm.
            return context.Token.SignHash(privateKey, hash, getDigestAlgorithm(hashAlgorithm));
        }

        private async Task<Pkcs11SynchronizationContext> enterContextAndGetTokenAsync()
        {
            // From here on, this context holds the module lock.
            var context = await pkcs11Synchronizer.EnterContextAsync(config);

            try
            {
                var tokens = context.TokenStore.GetTokens();

                Pkcs11Token? token;
                if (!string.IsNullOrEmpty(config.TokenSerialNumber))
                {
                    token = tokens.FirstOrDefault(t => t.TokenInfo.SerialNumber == config.TokenSerialNumber);
                    if (token == null)
                        throw new KeyStoreException("No token was found with serial number '" + config.TokenSerialNumber + "'", KeyStoreName);
                }
                else if (!string.IsNullOrEmpty(config.TokenLabel))
                {
                    token = tokens.FirstOrDefault(t => t.TokenInfo.Label == config.TokenLabel);
                    if (token == null)
                        throw new KeyStoreException("No token was found with label '" + config.TokenLabel + "'", KeyStoreName);
                }
                else
                {
                    token = tokens.FirstOrDefault();
                    if (token == null)
                        throw new KeyStoreException("No tokens found", KeyStoreName);
                }

                context.Token = token;
                return context;
            }
            catch
            {
                context.Dispose();
                throw;
            }
		}

		private TokenRsaPrivateKey getRsaPrivateKey(Pkcs11SynchronizationContext context, Pkcs11KeyParameters keyParams)
		{
			// All private keys on the token are listed on each lookup.
			var tokenPrivateKeys = context.Token.GetPrivateKeys();

            // The as cast yields null when the matched key is not an RSA key; the ! only silences
            // the nullable warning.
            return (getKey(context, keyParams, tokenPrivateKeys) as TokenRsaPrivateKey)!;
		}

		private TokenSecretKey getAesKey(Pkcs11SynchronizationContext context, Pkcs11KeyParameters keyParams)
        {
            var tokenSecretKeys = context.Token.GetSecretKeys();

            return getKey(context, keyParams, tokenSecretKeys);
        }

        private TTokenKey getKey<TTokenKey>(Pkcs11SynchronizationContext context, Pkcs11KeyParameters keyParams, IEnumerable<TTokenKey> tokenPrivateKeys) where TTokenKey : TokenKey
        {
            if (keyParams.HasId())
            {
                // IDs are compared byte by byte, and the first key with an equal ID wins.
                var tokenPrivateKey = tokenPrivateKeys.FirstOrDefault(k => k.Id.SequenceEqual(keyParams.Id!));
                if (tokenPrivateKey == null)
                    throw new KeyStoreKeyNotFoundException("Key with ID " + keyParams.Id!.ConvertToHexString() + " not found on token " + context.Token.TokenInfo.SerialNumber, KeyStoreName, keyParams);

                return tokenPrivateKey;
            }
            else if (keyParams.HasLabel())
            {
                // Labels are compared ordinally, ignoring case only when configured. Calling
                // Equals on the requested label means a key with no label simply fails to match.
                var stringComparison = config.IgnoreCaseOnLabelMatching ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                var tokenPrivateKey = tokenPrivateKeys.FirstOrDefault(k => keyParams.Label!.Equals(k.Label, stringComparison));
                if (tokenPrivateKey == null)
                    throw new KeyStoreKeyNotFoundException("Key with label '" + keyParams.Label + "' not found on token " + context.Token.TokenInfo.SerialNumber, KeyStoreName, keyParams);

                return tokenPrivateKey;
            }
            else
            {
                // Reached when both Id and Label are null or empty.
                throw new ArgumentException("Either the key's ID or label must be specified");
            }
        }

        /// <summary>
        /// Any other hash, such as SHA-384, throws NotSupportedException.
        /// </summary>
        private static DigestAlgorithm getDigestAlgorithm(HashAlgorithmName algName)
        {
            if (algName == HashAlgorithmName.SHA256)
                return DigestAlgorithm.SHA256;
            if (algName == HashAlgorithmName.SHA512)
                return DigestAlgorithm.SHA512;
            throw new NotSupportedException("Hash algorithm not supported: " + algName);
        }
    }
}
