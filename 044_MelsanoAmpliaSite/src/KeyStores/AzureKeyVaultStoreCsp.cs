/*
 * Connects key-store operations to an Azure Key Vault through the Azure SDK: it creates RSA and EC
 * keys, reads public keys, signs hashes, decrypts and deletes keys. Each key is referred to by
 * AzureKeyParameters, which hold the vault key identifier URI (Kid), the key type and the curve
 * name. Every operation apart from creation and normalization first requires those parameters to
 * be normalized, and NormalizeParametersAsync fills them from the vault when needed. A lazily
 * built HTTP transport is shared by the management KeyClient and by CryptographyClient instances
 * cached per Kid. The vault's KeyNotFound errors are rethrown as KeyStoreKeyNotFoundException.
 */
using Azure;
using Azure.Core;
using Azure.Core.Pipeline;
using Azure.Security.KeyVault.Keys;
using Azure.Security.KeyVault.Keys.Cryptography;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Melsano.Pki.Asn1;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using PublicKey = Melsano.Pki.PublicKey;
using SignatureAlgorithm = Azure.Security.KeyVault.Keys.Cryptography.SignatureAlgorithm;
namespace Melsano.Amplia.Site.KeyStores;

// https://learn.microsoft.com/en-us/rest/api/keyvault

/// <summary>
/// Key store connector for the Azure Key Vault.
/// </summary>
public class AzureKeyVaultStoreCsp : BaseKeyStoreCsp<AzureKeyParameters>
{
	#region Constants and Fields

	/// <summary>
	/// Supplies the endpoint, the HSM flag and the credential settings used across all requests.
	/// </summary>
	private readonly AzureKeyVaultConfig config;
	private readonly IHttpClientFactory httpClientFactory;
	private readonly TokenCredential credential;

	/// <summary>
	/// Built on first access through the Transport and KeyClient properties, and set back to null
	/// by Dispose so that later access builds them again.
	/// </summary>
	private HttpPipelineTransport? _transport;
	private KeyClient? _keyClient;
	/// <summary>
	/// Keyed by the full Kid string, version included, so each key version gets its own client, and
	/// the client is reused across sign and decrypt calls.
	/// </summary>
	private readonly ConcurrentDictionary<string, CryptographyClient> cryptographyClients = new();

	#endregion Constants and Fields

	#region Private Static Fields

	/// <summary>
	/// Mapping of the recommened curve OIDs to those expected by the Keyvault
	/// </summary>
	private static readonly IReadOnlyDictionary<string, KeyCurveName> curveNamesByOid = new Dictionary<string, KeyCurveName>
	{
		// See https://www.rfc-editor.org/rfc/rfc9518#name-remarks-on-algorithm-paramet
		// See https://csrc.nist.gov/pubs/fips/186-5/final

		{ "1.2.840.10045.3.1.7", KeyCurveName.P256 },
		{ "1.3.132.0.10", KeyCurveName.P256K },
		{ "1.3.132.0.34", KeyCurveName.P384 },
		{ "1.3.132.0.35", KeyCurveName.P521 },
	};

	#endregion Private Static Fields

	#region Constructor

	/// <summary>
	/// The credential is obtained once from the configuration fields, and no vault request is made
	/// here.
	/// </summary>
	public AzureKeyVaultStoreCsp(AzureKeyVaultConfig config, IHttpClientFactory httpClientFactory, IAzureCredentialFactory credentialFactory) : base(config.Name)
	{
		this.config = config;
		this.httpClientFactory = httpClientFactory;

		credential = credentialFactory.GetCredential(new AzureCredentialRequest
		{
			AppId = config.AppId,
			AppKey = config.AppKey,
			CertThumb = config.CertThumb,
			TenantId = config.TenantId,
			UseManagedIdentity = config.UseManagedIdentity
		});
	}

	#endregion Constructor

	#region Private/Protected Properties

	/// <summary>
	/// Gets the transport used for the HTTP communication with the Azure Key Vault API.
	/// </summary>
	private HttpPipelineTransport Transport => _transport
		??= new HttpClientTransport(httpClientFactory.CreateClient("AzureKeyVaultStore:" + config.Endpoint));

	/// <summary>
	/// Gets the client used to query the KeyVault, initializing it if necessary.
	/// </summary>
	protected KeyClient KeyClient => _keyClient ??= new KeyClient(
		new Uri(config.Endpoint),
		credential,
		new KeyClientOptions(KeyClientOptions.ServiceVersion.V7_6)
		{
			Transport = Transport
		});

	#endregion Private/Protected Properties

	#region Private/Protected Methods

	/// <summary>
	/// The Kid is used directly as the key URI for the cryptography client, which shares the same
	/// transport as the KeyClient.
	/// </summary>
	private CryptographyClient getCryptographyClient(string kid) => cryptographyClients.GetOrAdd(kid, k =>
		new CryptographyClient(new Uri(k), credential, new CryptographyClientOptions(CryptographyClientOptions.ServiceVersion.V7_6)
		{
			Transport = Transport
		}));

	/// <inheritdoc />
	protected override async Task<AzureKeyParameters> CreateRSAKeyAsync(string name, int size)
	{
		// config.UseHsm selects a hardware-protected key, and the given name becomes the key's
		// name in the vault.
		var result = await KeyClient.CreateRsaKeyAsync(new CreateRsaKeyOptions(name, config.UseHsm)
		{
			KeySize = size,
		});

		var key = result.Value;
		// The returned Kid includes the new key's version, and CurveName stays null for RSA keys.
		return new AzureKeyParameters
		{
			Kid = key.Key.Id,
			Kty = key.KeyType.ToString(),
			CurveName = key.Key.CurveName?.ToString(),
		};
	}

	/// <inheritdoc />
	protected override async Task<AzureKeyParameters> CreateECKeyAsync(string name, string curveOid)
	{
		// The OID is translated before the request, so an unsupported curve throws before anything
		// is sent to the vault.
		var result = await KeyClient.CreateEcKeyAsync(new CreateEcKeyOptions(name, config.UseHsm)
		{
			CurveName = getCurveName(curveOid),
		});

		var key = result.Value;
		return new AzureKeyParameters
		{
			Kid = key.Key.Id,
			Kty = key.KeyType.ToString(),
			CurveName = key.Key.CurveName?.ToString(),
		};
	}

	/// <summary>
	/// Forward lookup in curveNamesByOid, for example "1.3.132.0.34" gives KeyCurveName.P384, and
	/// any OID absent from the table throws.
	/// </summary>
	private static KeyCurveName getCurveName(string curveOid) => curveNamesByOid.TryGetValue(curveOid, out var curveName)
		? curveName : throw new NotSupportedException("Curve not suported: " + curveOid);

	/// <summary>
	/// Reverse lookup by comparing KeyCurveName.ToString() with the stored name, which works
	/// because the create and normalize methods store CurveName in that same ToString form.
	/// </summary>
	private static string getCurveOid(string curveName)
	{
		foreach (var pair in curveNamesByOid)
		{
			if (pair.Value.ToString() == curveName)
				return pair.Key;
		}

		throw new NotSupportedException("Unsupported curve: " + curveName);
	}

	/// <summary>
	/// Returns the parameters unchanged, with no vault call, when they are already normalized, so
	/// the vault is only queried when, for example, an EC key lacks its curve name.
	/// </summary>
	protected override async Task<AzureKeyParameters> NormalizeParametersAsync(AzureKeyParameters keyParams)
	{
		if (isNormalized(keyParams))
		{
			return keyParams;
		}

		// Fetching by name alone returns the key's current version, so the resulting Kid can name
		// a newer version than the one passed in.
		var key = await KeyClient.GetKeyAsync(new KeyVaultKeyIdentifier(new Uri(keyParams.Kid!)).Name);

		return new AzureKeyParameters
		{
			Kid = key.Value.Key.Id,
			Kty = key.Value.Key.KeyType.ToString(),
			CurveName = key.Value.Key.CurveName?.ToString(),
		};
	}

	protected override async Task<PublicKey> GetPublicKeyAsync(AzureKeyParameters keyParams)
	{
		checkNormalized(keyParams);

		KeyVaultKey key;
		try
		{
			// Both name and version are parsed from the Kid so that exactly that key version is
			// fetched.
			var keyId = new KeyVaultKeyIdentifier(new Uri(keyParams.Kid!));
			var result = await KeyClient.GetKeyAsync(keyId.Name, keyId.Version);
			key = result.Value;
		}
		catch (RequestFailedException ex) when (isKeyNotFound(ex))
		{
			throw new KeyStoreKeyNotFoundException("No key with Kid " + keyParams.Kid +
				" was found on key store " + KeyStoreName, KeyStoreName, keyParams, ex);
		}

		if (keyParams.IsRSA)
		{
			// Built from the JSON Web Key modulus N and public exponent E.
			return new RSAPublicKey(key.Key.N.ToArray(), key.Key.E.ToArray());
		}
		else if (keyParams.IsEC)
		{
			var curveOid = getCurveOid(keyParams.CurveName!);
			// Builds an uncompressed point 0x04 || X || Y. For P-256, with 32-byte coordinates,
			// that makes 1 + 32 + 32 = 65 bytes.
			var q = new byte[] { 0x04 }.Concat(key.Key.X).Concat(key.Key.Y).ToArray();
			return ECPublicKey.CreateFromQ(q, curveOid, strict: false);
		}

		throw new NotSupportedException("Unsupported key type: " + keyParams.Kty);
	}

	/// <inheritdoc />
	protected override async Task<byte[]> SignHashAsync(AzureKeyParameters keyParams, byte[] hash,
		HashAlgorithmName hashAlgorithm, CancellationToken cancellationToken)
	{
		checkNormalized(keyParams);

		SignResult result;
		try
		{
			// The caller passes an already computed hash, and the vault signs it with the
			// algorithm chosen from the key type and hash name.
			var cryptographyClient = getCryptographyClient(keyParams.Kid!);
			result = await cryptographyClient.SignAsync(
				getSignatureAlgorithm(keyParams, hashAlgorithm),
				hash,
				cancellationToken);
		}
		catch (RequestFailedException ex) when (isKeyNotFound(ex))
		{
			throw new KeyStoreKeyNotFoundException("No key with Kid " + keyParams.Kid +
				" was found on key store " + KeyStoreName, KeyStoreName, keyParams, ex);
		}

		// RSA signatures are returned as the vault produced them, while EC signatures are passed
		// through ECDsaEncoding.EncodeX509Signature.
		return encodeSignature(result.Signature, keyParams);
	}

	protected override async Task<byte[]> DecryptAsync(AzureKeyParameters keyParams, CipherAlgorithmAndValueModel cipher, CancellationToken cancellationToken)
	{
		checkNormalized(keyParams);

		DecryptResult result;
		try
		{
			var cryptographyClient = getCryptographyClient(keyParams.Kid!);
			// Only the RSA-OAEP variants listed in getEncryptionAlgorithm are accepted, and any
			// other algorithm throws before the request.
			result = await cryptographyClient.DecryptAsync(
				getEncryptionAlgorithm(cipher.Algorithm),
				cipher.Value, cancellationToken);
		}
		catch (RequestFailedException ex) when (isKeyNotFound(ex))
		{
			throw new KeyStoreKeyNotFoundException("No key with Kid " + keyParams.Kid +
				" was found on key store " + KeyStoreName, KeyStoreName, keyParams, ex);
		}

		return result.Plaintext;
	}

	/// <inheritdoc />
	protected override async Task DeleteKeyAsync(AzureKeyParameters keyParams)
	{
		checkNormalized(keyParams);

		KeyVaultKeyIdentifier keyId = new(new Uri(keyParams.Kid!));
		string keyName = keyId.Name;

		try
		{
			// Deletion is started by key name rather than by Kid version, and the call returns
			// without waiting for the delete operation to finish.
			await KeyClient.StartDeleteKeyAsync(keyName);
		}
		catch (RequestFailedException ex) when (isKeyNotFound(ex))
		{
			throw new KeyStoreKeyNotFoundException("No key with Kid " + keyParams.Kid +
				" was found on key store " + KeyStoreName, KeyStoreName, keyParams, ex);
		}
	}

	/// <summary>
	/// Only this error code is translated, so other request failures reach the caller unchanged.
	/// </summary>
	private static bool isKeyNotFound(RequestFailedException ex) => ex.ErrorCode == AzureErrorCodes.KeyNotFound;

	/// <summary>
	/// For RSA the hash picks RS256, RS384 or RS512. For EC, SHA-256 gives ES256K on P-256K and
	/// ES256 otherwise, while SHA-384 and SHA-512 give ES384 and ES512 whatever the curve.
	/// </summary>
	private static SignatureAlgorithm getSignatureAlgorithm(AzureKeyParameters keyParams, HashAlgorithmName hashAlgorithmName)
	{
		if (keyParams.IsRSA)
		{
			if (hashAlgorithmName == HashAlgorithmName.SHA256)
				return SignatureAlgorithm.RS256;
			if (hashAlgorithmName == HashAlgorithmName.SHA384)
				return SignatureAlgorithm.RS384;
			if (hashAlgorithmName == HashAlgorithmName.SHA512)
				return SignatureAlgorithm.RS512;
			throw new NotSupportedException($"Unsupported hash algorithm: {hashAlgorithmName}");
		}
		else if (keyParams.IsEC)
		{
			if (hashAlgorithmName == HashAlgorithmName.SHA256)
				return keyParams.CurveName == KeyCurveName.P256K.ToString() ?
					SignatureAlgorithm.ES256K : SignatureAlgorithm.ES256;
			if (hashAlgorithmName == HashAlgorithmName.SHA384)
				return SignatureAlgorithm.ES384;
			if (hashAlgorithmName == HashAlgorithmName.SHA512)
				return SignatureAlgorithm.ES512;
			throw new NotSupportedException($"Unsupported hash algorithm: {hashAlgorithmName}");
		}
		else
		{
			throw new NotSupportedException("Unsupported key type: " + keyParams.Kty);
		}
	}

	/// <summary>
	/// Maps RSA_OAEP_SHA1 to RsaOaep and RSA_OAEP_SHA256 to RsaOaep256, and throws for every other
	/// value.
	/// </summary>
	private static EncryptionAlgorithm getEncryptionAlgorithm(EncryptionAlgorithms algorithm) => algorithm switch
	{
		EncryptionAlgorithms.RSA_OAEP_SHA1 => EncryptionAlgorithm.RsaOaep,
		EncryptionAlgorithms.RSA_OAEP_SHA256 => EncryptionAlgorithm.RsaOaep256,

		_ => throw new NotSupportedException($"Encryption algorithm not supported: {algorithm}")
	};

	private static byte[] encodeSignature(byte[] signature, AzureKeyParameters keyParams)
	{
		if (keyParams.IsRSA)
		{
			return signature;
		}
		else if (keyParams.IsEC)
		{
			return ECDsaEncoding.EncodeX509Signature(signature);
		}
		else
		{
			throw new NotSupportedException("Unsupported key type: " + keyParams.Kty);
		}
	}

	/// <summary>
	/// Guards each vault operation so it never runs on parameters missing the Kid, or the curve for
	/// an EC key.
	/// </summary>
	private static void checkNormalized(AzureKeyParameters keyParams)
	{
		if (!isNormalized(keyParams))
		{
			throw new InvalidOperationException("The given key parameters are not normalized");
		}
	}

	/// <summary>
	/// An RSA key with a non-empty Kid counts as normalized, while an EC key also needs a non-empty
	/// CurveName.
	/// </summary>
	private static bool isNormalized(AzureKeyParameters keyParams) =>
		!String.IsNullOrEmpty(keyParams.Kid) && (!keyParams.IsEC || !String.IsNullOrEmpty(keyParams.CurveName));

	/// <summary>
	/// Drops the client and transport references after the base disposal, and any later access
	/// recreates them lazily.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();
		_keyClient = null;
		cryptographyClients.Clear();
		_transport = null;
	}

	/// <summary>
	/// Error-code strings are compared against RequestFailedException.ErrorCode values returned by
	/// the vault.
	/// </summary>
	private static class AzureErrorCodes
	{
		public const string BadParameter = "BadParameter";
		public const string KeySizeNotSupported = "KeySizeNotSupported";
		public const string KeyNotFound = "KeyNotFound";
	}

	#endregion Private/Protected Methods
}
