/*
 * A key store that keeps each partition as a user account on a KMIP service, with the partition
 * name used as the username. A connection creates a KMIP client with a credential and then checks
 * that the requester's user type matches the expected role: VCO for administration, and User for
 * root and partitions. Partition creation uses the VCO account to create a user with a temporary
 * PIN, then logs in as that user to replace it with the caller's PIN. Whether a partition needs
 * OTP is kept as JSON in ProtectedState: PIN connection reads it and OTP seed generation sets it.
 * The nested CSP sends RSA, AES, token and PIN operations through the connected client.
 */
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Credentials;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads;
using Melsano.Pki;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using OtpNet;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.KeyStores.Kryptus
{
	public class KryptusKeyStore : BaseKeyStore<KryptusKeyStoreConfig>
	{
        /// <summary>
        /// Stored as JSON in the partition's ProtectedState. It is read on PIN connection and
        /// rewritten when an OTP seed is generated.
        /// </summary>
        private class PartitionState
        {
            public bool IsOtpProtected { get; set; }

            public string Serialize() => JsonConvert.SerializeObject(this);

            public static PartitionState Deserialize(string state) => JsonConvert.DeserializeObject<PartitionState>(state);
        }

		public KryptusKeyStore(ILogger<KryptusKeyStore> logger, IOptions<GeneralConfig> generalConfig, ILoggerFactory loggerFactory, IHttpClientFactory httpClientFactory)
		{
			this.logger = logger;
			this.generalConfig = generalConfig;
			this.loggerFactory = loggerFactory;
			this.httpClientFactory = httpClientFactory;
		}

		public override bool SupportsPartitioning => true;

        public override bool SupportsAes => true;

        public override HashAlgorithmName OtpDigestAlgorithm => HashAlgorithmName.SHA256;

		public override int OtpCodeSize => 8;

		/// <summary>
		/// Logs in with the configured root credentials, which must belong to a User-type account,
		/// and returns a CSP with no partition bound.
		/// </summary>
		public override async Task<IKeyStoreCsp> ConnectRootAsync()
		{
			var client = await connectRootAsync();
			return new KryptusKeyStoreCsp(this, client);
		}

		/// <summary>
		/// Builds a new client around a named HttpClient for the given credential. No request is
		/// sent here; the first call to the service happens in ensureUserTypeAsync.
		/// </summary>
		private KryptusKmipClient createKmipClientAsync(Credential credential)
		{
			return new KryptusKmipClient(Config, loggerFactory.CreateLogger<KryptusKmipClient>(), generalConfig, httpClientFactory.CreateClient(nameof(KryptusKmipClient)), credential);
		}

		private async Task<KryptusKmipClient> connectVcoAsync()
		{
			return await connectClientAsync(new UsernameAndPasswordCredential(Config.VcoUsername, Config.VcoPassword), KmipUserTypes.VCO);
		}

		private async Task<KryptusKmipClient> connectRootAsync()
		{
			return await connectClientAsync(new UsernameAndPasswordCredential(Config.RootUsername, Config.RootPassword), KmipUserTypes.User);
		}

		private async Task<KryptusKmipClient> connectUserWithPasswordAsync(string username, string password)
		{
			return await connectClientAsync(new UsernameAndPasswordCredential(username, password), KmipUserTypes.User);
		}

		/// <summary>
		/// Turns KMIP login failures into key store errors: a wrong password becomes an incorrect
		/// PIN, and a temporary block becomes a locked partition. Any other exception passes
		/// through unchanged.
		/// </summary>
		private async Task<KryptusKmipClient> connectUserWithProvidedPasswordAsync(string username, string password)
		{
			try
			{
				return await connectUserWithPasswordAsync(username, password);
			}
			catch (KryptusKmipInvalidUsernameOrPasswordException ex)
			{
				throw new KeyStoreIncorrectPinException(Name, null, ex);
			}
			catch (KryptusKmipUserTemporarilyBlockedException ex)
			{
				throw new KeyStorePartitionLockedException("The partition is locked", Name, ex);
			}
		}

		/// <summary>
		/// The username only goes into the exception; the login itself uses just the session token.
		/// </summary>
		private async Task<KryptusKmipClient> connectUserWithAuthTokenAsync(string username, string token)
		{
			try
			{
				return await connectClientAsync(new SessionTokenCredential(token), KmipUserTypes.User);
			}
			catch (KryptusKmipInvalidUsernameOrPasswordException ex)
			{
				throw new KeyStoreBadAuthenticationTokenException(Name, username, null, null, ex);
			}
		}

		/// <summary>
		/// The requester-info call serves as both the authentication check and the role check.
		/// Valid credentials for the wrong role still fail with KeyStoreException, so configured
		/// root credentials that belong to a VCO account are rejected.
		/// </summary>
		private async Task<KryptusKmipClient> connectClientAsync(Credential credential, KmipUserTypes userType)
		{
			var client = createKmipClientAsync(credential);
			await ensureUserTypeAsync(client, userType);
			return client;
		}

		private async Task ensureUserTypeAsync(KryptusKmipClient client, KmipUserTypes userType)
		{
			var res = await client.GetRequesterInfoAsync();
			if (res.UserType != userType)
			{
				throw new KeyStoreException($"Expected user to be {userType}, but credentials are for {res.UserType}", Name, null);
			}
		}

		/// <summary>
		/// The order matters: the VCO creates the user with a temporary PIN, the new user logs in
		/// with it, and then the PIN is changed to the caller's. If the service rejects the new
		/// PIN, the freshly created user is deleted so that no half-made partition remains. A
		/// failure in that deletion is only logged, and the PIN validation error is still thrown.
		/// </summary>
		public override async Task<IKeyStorePartitionInfo> CreatePartitionAsync(string pin)
		{
			var username = generateUsername();
        
			var client = await connectVcoAsync();
			var res = await client.CreateUserAsync(username, KmipUserTypes.User, false);
        
			var partitionClient = await connectUserWithPasswordAsync(username, res.TemporaryPin);
			try
			{
				await partitionClient.ChangePasswordAsync(res.TemporaryPin, pin);
			}
			catch (KryptusKmipInvalidPasswordException kryptusException)
			{
				try
				{
					await client.DeleteUserAsync(username, KmipUserTypes.User);
				}
				catch (Exception ex)
				{
					logger.LogWarning(EventIds.KryptusUserDeleteError, ex, "An exception ocurred while trying to delete an user.");
				}
				throw new KeyStorePinValidationFailedException(kryptusException.Message, Name, kryptusException);
			}

			var state = new PartitionState { IsOtpProtected = false };
			return new KeyStorePartitionInfo(username, state.Serialize());
		}

		/// <summary>
		/// Builds a username from lowercase letters and digits, with UsernameMaxLength passed as
		/// the length to SecureRandom.NextPassword.
		/// </summary>
		private static string generateUsername()
		{
			var rnd = new SecureRandom();
			return rnd.NextPassword(UsernameAlphabet, UsernameMaxLength);
		}

		/// <summary>
		/// The OTP requirement is checked from the stored state before any request is sent. With
		/// bypassOtp set, a PIN alone is enough even for an OTP-protected partition.
		/// </summary>
		public override async Task<IKeyStoreCsp> ConnectPartitionPinAsync(IKeyStorePartitionInfo partitionInfo, string pin, bool bypassOtp = false, bool isLastAttempt = false)
		{
			var state = PartitionState.Deserialize(partitionInfo.ProtectedState);
			if (!bypassOtp && state.IsOtpProtected)
			{
				throw new KeyStoreOtpRequiredException($"The key store {Name}'s partition {partitionInfo.Name} requires PIN and OTP for authentication, but only a PIN was provided", Name, null);
			}
			var partitionClient = await connectUserWithProvidedPasswordAsync(partitionInfo.Name, pin);
			return new KryptusKeyStoreCsp(this, partitionClient, partitionInfo.Name);
		}

		/// <summary>
		/// The PIN login comes first because the OTP seed is secret data stored in the partition
		/// itself. The code is checked as SHA-256 TOTP with OtpCodeSize digits. The window is
		/// symmetric: with stepSeconds 30 and verificationWindow 1, codes from the previous,
		/// current and next 30-second steps are accepted.
		/// </summary>
		public override async Task<IKeyStoreCsp> ConnectPartitionPinOtpAsync(IKeyStorePartitionInfo partitionInfo, string pin, string otpSeedName, string otpValue, int stepSeconds, int verificationWindow, bool isLastAttempt = false)
		{
			var partitionClient = await connectUserWithProvidedPasswordAsync(partitionInfo.Name, pin);
        
			var otpSeed = await partitionClient.GetSecretDataAsync(otpSeedName);
			var totp = new Totp(otpSeed.SecretData, stepSeconds, OtpHashMode.Sha256, OtpCodeSize);
			if (!totp.VerifyTotp(otpValue, out _, new VerificationWindow(verificationWindow, verificationWindow)))
			{
				throw new KeyStoreIncorrectOtpValueException(Name, null);
			}

			return new KryptusKeyStoreCsp(this, partitionClient, partitionInfo.Name);
		}

		/// <summary>
		/// This path reads no PartitionState, so it performs no OTP check; the session token alone
		/// authenticates.
		/// </summary>
		public override async Task<IKeyStoreCsp> ConnectPartitionTokenAsync(IKeyStorePartitionInfo partitionInfo, string token)
		{
			var client = await connectUserWithAuthTokenAsync(partitionInfo.Name, token);
			return new KryptusKeyStoreCsp(this, client, partitionInfo.Name);
		}

		class KryptusKeyStoreCsp : BaseKeyStoreCsp<KryptusKeyParameters>
		{
			const int OtpSeedLength = 32;

			private readonly KryptusKmipClient client;
			/// <summary>
			/// Created only when a CSP first generates an OTP seed.
			/// </summary>
			readonly Lazy<RandomNumberGenerator> randomNumberGenerator = new Lazy<RandomNumberGenerator>(() => RandomNumberGenerator.Create());

			public KryptusKeyStoreCsp(KryptusKeyStore keyStore, KryptusKmipClient client, string partition = null) : base(keyStore.Name, partition)
			{
				this.client = client;
			}

			protected override async Task<KryptusKeyParameters> CreateRSAKeyAsync(string name, int size)
			{
				// Creates two objects from one name, for example "k1" becomes "k1-private" and
				// "k1-public". The private key may sign and decrypt, and the public key may verify
				// and encrypt. Both are activated before their identifiers are returned.
				var res = await client.CreateKeyPairAsync(name + "-private", name + "-public", KmipCryptographicUsageMasks.Sign | KmipCryptographicUsageMasks.Decrypt, KmipCryptographicUsageMasks.Verify | KmipCryptographicUsageMasks.Encrypt, KmipCryptographicAlgorithms.RSA, size);
				await client.ActivateAsync(res.PublicKeyUniqueIdentifier);
				await client.ActivateAsync(res.PrivateKeyUniqueIdentifier);

				return new KryptusKeyParameters
				{
					PublicKeyUniqueIdentifier = res.PublicKeyUniqueIdentifier,
					PrivateKeyUniqueIdentifier = res.PrivateKeyUniqueIdentifier
				};
			}

			protected override async Task<PublicKey> GetPublicKeyAsync(KryptusKeyParameters keyParams)
			{
				var res = await client.GetRsaPublicKeyAsync(keyParams.PublicKeyUniqueIdentifier);
				return res.PublicKey;
			}

			/// <summary>
			/// The hash is already computed by the caller; the service signs it with RSA and PKCS#1
			/// v1.5 padding, and the hash algorithm is sent along.
			/// </summary>
			protected override async Task<byte[]> SignHashAsync(KryptusKeyParameters keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, CancellationToken cancellationToken)
			{
				KmipHashingAlgorithms hashingAlgorithm = getKmipHashingAlgorithm(hashAlgorithm);

				var res = await client.SignHashAsync(keyParams.PrivateKeyUniqueIdentifier, hash, KmipCryptographicAlgorithms.RSA, hashingAlgorithm, KmipPaddingMethods.PKCS1V1_5, cancellationToken);
				return res.SignedHash;
			}

			/// <summary>
			/// The lifetime returned is the proposed one as given; the service's own session length
			/// is not queried.
			/// </summary>
			public override async Task<(string value, TimeSpan lifetime)> IssueAuthenticationTokenAsync(TimeSpan proposedLifetime)
			{
				var res = await client.GetSessionCredentialAsync();
				return (res.SessionToken, proposedLifetime);
			}

			/// <summary>
			/// Registers 32 random bytes as secret data under a GUID name. It returns the service's
			/// unique identifier, which is the name ConnectPartitionPinOtpAsync later passes to
			/// GetSecretDataAsync. ProtectedState is changed on the passed partitionInfo object, so
			/// the caller must store that object for the OTP requirement to apply.
			/// </summary>
			public override async Task<(string otpSeedName, byte[] seedValue)> GenerateOtpSeedAsync(IKeyStorePartitionInfo partitionInfo, int stepSeconds)
			{
				var state = PartitionState.Deserialize(partitionInfo.ProtectedState);
				var name = Guid.NewGuid().ToString();

				var seed = new byte[OtpSeedLength];
				randomNumberGenerator.Value.GetBytes(seed);

				var res = await client.RegisterSecretDataAsync(seed, KmipSecretDataTypes.Seed, name);

				state.IsOtpProtected = true;
				partitionInfo.ProtectedState = state.Serialize();

				return (res.UniqueIdentifier, seed);
			}

			/// <summary>
			/// Changes the password of the logged-in account; errors from the service are not
			/// mapped to key store exceptions here.
			/// </summary>
			public override async Task ChangePinAsync(IKeyStorePartitionInfo partitionInfo, string oldPin, string newPin)
			{
				await client.ChangePasswordAsync(oldPin, newPin);
			}

			/// <summary>
			/// Only MD5 and SHA-1/256/384/512 are mapped; any other algorithm throws before a
			/// request is sent.
			/// </summary>
			private KmipHashingAlgorithms getKmipHashingAlgorithm(HashAlgorithmName hashAlgorithm)
			{
				if (hashAlgorithm == HashAlgorithmName.MD5) return KmipHashingAlgorithms.MD5;
				if (hashAlgorithm == HashAlgorithmName.SHA1) return KmipHashingAlgorithms.SHA_1;
				if (hashAlgorithm == HashAlgorithmName.SHA256) return KmipHashingAlgorithms.SHA_256;
				if (hashAlgorithm == HashAlgorithmName.SHA384) return KmipHashingAlgorithms.SHA_384;
				if (hashAlgorithm == HashAlgorithmName.SHA512) return KmipHashingAlgorithms.SHA_512;

				throw new NotImplementedException($"Usage of {hashAlgorithm} algorithm is not implemented.");
			}

			/// <summary>
			/// The key is created for encryption and decryption only and is activated before its
			/// identifier is returned.
			/// </summary>
			protected override async Task<KryptusKeyParameters> CreateAesKey(string name, int size)
			{
				var res = await client.CreateKeyAsync(name, KmipCryptographicUsageMasks.Encrypt | KmipCryptographicUsageMasks.Decrypt, KmipCryptographicAlgorithms.AES, size);

				await client.ActivateAsync(res.UniqueIdentifier);

				return new KryptusKeyParameters
				{
					SymmetricKeyUniqueIdentifier = res.UniqueIdentifier
				};
			}

			/// <summary>
			/// Imported key bytes get the same usage mask and activation as generated AES keys.
			/// </summary>
			protected override async Task<KryptusKeyParameters> ImportAesKeyAsync(string name, byte[] key)
			{
				var res = await client.RegisterAesKeyAsync(key, name, KmipCryptographicUsageMasks.Encrypt | KmipCryptographicUsageMasks.Decrypt);

				await client.ActivateAsync(res.UniqueIdentifier);

				return new KryptusKeyParameters
				{
					SymmetricKeyUniqueIdentifier = res.UniqueIdentifier
				};
			}

			/// <summary>
			/// Parameters from an RSA key have no symmetric identifier and are rejected. Encryption
			/// uses CBC with PKCS5 padding and the caller's IV.
			/// </summary>
			protected override async Task<byte[]> EncryptAesAsync(KryptusKeyParameters keyParams, byte[] plaintext, byte[] iv)
			{
				if (keyParams.SymmetricKeyUniqueIdentifier == null)
				{
					throw new ArgumentNullException(nameof(keyParams), "The given Key is not a SymmetricKey.");
				}
				var res = await client.EncryptAsync(keyParams.SymmetricKeyUniqueIdentifier, plaintext, iv, KmipBlockCipherModes.CBC, KmipPaddingMethods.PKCS5);
				return res.EncryptedData;
			}

			/// <summary>
			/// Must use the same CBC mode, PKCS5 padding and IV as the encryption for the plaintext
			/// to come back.
			/// </summary>
			protected override async Task<byte[]> DecryptAesAsync(KryptusKeyParameters keyParams, byte[] ciphertext, byte[] iv)
			{
				if (keyParams.SymmetricKeyUniqueIdentifier == null)
				{
					throw new ArgumentNullException(nameof(keyParams), "The given Key is not a SymmetricKey.");
				}
				var res = await client.DecryptAsync(keyParams.SymmetricKeyUniqueIdentifier, ciphertext, iv, KmipBlockCipherModes.CBC, KmipPaddingMethods.PKCS5);
				return res.Data;
			}

			/// <summary>
			/// RSA parameters have no symmetric identifier, so they fall back to the base
			/// implementation; AES keys take their type and size from the service attributes.
			/// </summary>
			protected override async Task<KeyInfo> GetKeyInfoAsync(KryptusKeyParameters keyParams)
			{
				if (keyParams.SymmetricKeyUniqueIdentifier == null)
				{
					return await base.GetKeyInfoAsync(keyParams);
				}

				var res = await client.GetKeyAttributesAsync(keyParams.SymmetricKeyUniqueIdentifier);
				return new KeyInfo(res.KeyType, res.KeySize);
			}
		}

		#region Private fields

		/// <summary>
		/// These 36 characters are the only ones that can appear in generated usernames.
		/// </summary>
		const string UsernameAlphabet = "abcdefghijklmnopqrstuvwxyz0123456789";
		const int UsernameMaxLength = 30;

		readonly ILogger<KryptusKeyStore> logger;
		readonly IOptions<GeneralConfig> generalConfig;
		readonly ILoggerFactory loggerFactory;
		readonly IHttpClientFactory httpClientFactory;

		#endregion
	}
}
