/*
 * Serves signing and encryption keys over HTTP under api/keys: listing, creating, importing and
 * registering keys, editing their metadata and key-store parameters, and using them to sign,
 * encrypt, decrypt and compute IDN values. Almost every per-key action first loads the key by id
 * through the key service and then asks the authorization service for a permission against that
 * loaded key, so the lookup always comes before the check. Actions that return a KeyModel build it
 * through one shared helper that gathers deletion eligibility, the associated CA and any stored
 * CSR. Operations taking a PIN report a wrong PIN inside a normal response, while cryptographic
 * failures are turned into API errors.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Security.Cryptography;

namespace Melsano.Amplia.Site.Controllers;

[DocumentedApi]
[Route("api/keys")]
public class KeysController : ControllerBase
{
	/// <summary>
	/// Collaborators supplied through the constructor; the controller holds no other state and does
	/// all its work through these.
	/// </summary>
	private readonly KeyService keyService;
	private readonly RequestContext requestContext;
	private readonly EntitiesRepository entitiesRepository;
	private readonly IKeyCsrStore keyCsrStore;
	private readonly IAuthorizationService authService;
	private readonly ModelConverter modelConverter;

	public KeysController(
		KeyService keyService, RequestContext requestContext, EntitiesRepository entitiesRepository,
		IKeyCsrStore keyCsrStore, IAuthorizationService authService, ModelConverter modelConverter)
	{
		this.keyService = keyService;
		this.requestContext = requestContext;
		this.entitiesRepository = entitiesRepository;
		this.keyCsrStore = keyCsrStore;
		this.authService = authService;
		this.modelConverter = modelConverter;
	}

	[HttpGet]
	[RequirePermission(Permissions.KeyReadMetadata)]
	public async Task<IEnumerable<KeySummary>> List()
	 => await keyService.GetKeysAsync();

	[HttpGet("paginated")]
	[RequirePermission(Permissions.KeyReadMetadata)]
	public async Task<PaginatedSearchResponse<KeySummary>> ListPaginated(PaginatedSearchParams searchParams)
	 => await keyService.GetKeysPaginatedAsync(searchParams);

	[HttpGet("purge-confirmation")]
	[RequirePermission(Permissions.KeyApprovePurge)]
	public async Task<PaginatedSearchResponse<KeyPurgeConfirmationSummary>> ListPurgeConfirmation(PaginatedSearchParams searchParams)
	=> await keyService.GetPurgeConfirmationKeysAsync(searchParams);

	/// <summary>
	/// Passes the request's ids and the caller's principal straight to the service; no key is
	/// loaded and no per-key permission is asked for in this action.
	/// </summary>
	[HttpPost("purge-confirmation")]
	public async Task ConfirmPurge([FromBody] ConfirmKeyPurgeRequest request)
	=> await keyService.ApproveKeyPurgeAsync(request.Ids, User);

	[RequirePermission(Permissions.KeyCreate)]
	[HttpPost]
	public async Task<KeyModel> Post([FromBody] CreateKeyRequest request)
	{
		// A non-empty KeyStore means the caller chooses where the key lives, which additionally
		// needs the integration-settings permission on the request's subscription; a null or empty
		// value skips this extra check.
		if (!string.IsNullOrEmpty(request.KeyStore))
		{
			await authService.RequirePermissionAsync(User, requestContext.RequestSubscription, Permissions.KeyUpdateIntegrationSettings);
		}

		var key = await keyService.GenerateKeyAsync(request);
		return await getModelAsync(key);
	}

	[RequirePermission(Permissions.KeyCreate)]
	[HttpPost("protected")]
	public async Task<KeyModel> CreateProtected([FromBody] CreateProtectedKeyRequest request)
	{
		if (!string.IsNullOrEmpty(request.KeyStore))
		{
			await authService.RequirePermissionAsync(User, requestContext.RequestSubscription, Permissions.KeyUpdateIntegrationSettings);
		}

		// Declared outside the try so the generated key is still in scope after it; the catch only
		// translates failed PIN validation.
		SigningKey key;
		try
		{
			key = await keyService.GenerateKeyAsync(request, pin: request.Pin);
		}
		catch (KeyStorePinValidationFailedException ex)
		{
			// The PIN validation failure becomes an ApiException with KEY_USER_PIN_PROBE_FAILED,
			// keeping the original message and inner exception; any other exception propagates
			// unchanged.
			throw new ApiException(ErrorCodes.KEY_USER_PIN_PROBE_FAILED, ex.Message, null, ex);
		}

		return await getModelAsync(key);
	}

	[RequirePermission(Permissions.KeyUpdateIntegrationSettings)]
	[HttpPut]
	public async Task<KeyModel> Register([FromBody] RegisterKeyRequest request)
	{
		// Registration is gated by the integration-settings permission rather than KeyCreate and
		// forwards only the name and parameters.
		var key = await keyService.RegisterKeyAsync(request.Name, request.Parameters);
		return await getModelAsync(key);
	}

	[RequirePermission(Permissions.KeyCreate)]
	[HttpPost("pkcs8")]
	public async Task<KeyModel> ImportPkcs8Key([FromBody] ImportPkcs8KeyRequest request)
	{
		if (!string.IsNullOrEmpty(request.KeyStore))
		{
			await authService.RequirePermissionAsync(User, requestContext.RequestSubscription, Permissions.KeyUpdateIntegrationSettings);
		}

		var key = await keyService.ImportPkcs8KeyAsync(request);
		return await getModelAsync(key);
	}

	[RequirePermission(Permissions.KeyCreate)]
	[HttpPost("aes")]
	public async Task<KeyModel> ImportAesKey([FromBody] ImportAesKeyRequest request)
	{
		if (!string.IsNullOrEmpty(request.KeyStore))
		{
			await authService.RequirePermissionAsync(User, requestContext.RequestSubscription, Permissions.KeyUpdateIntegrationSettings);
		}

		// The key arrives as bytes and the supported lengths are compared in bits: a 32-byte key
		// gives 32 * 8 = 256 and is accepted only if 256 is in Constants.SupportedAesKeyLengths.
		// This runs before the import, so a wrong size never reaches the service.
		if (!Constants.SupportedAesKeyLengths.Contains(request.Key.Length * 8))
		{
			throw new ApiException(ErrorCodes.KEY_SIZE_INVALID, "The key size is invalid");
		}

		var key = await keyService.ImportAesKeyAsync(request);
		return await getModelAsync(key);
	}

	[RequirePermission(Permissions.KeyUpdateIntegrationSettings)]
	[HttpGet("key-store/example/{type}")]
	public async Task<object> ExampleKeyStoreParameter(string type)
	 => await keyService.GetExampleKeyStoreParametersAsync(type);

	/// <summary>
	/// With no permission attribute here, the check is made against the loaded key itself, so the
	/// key must be fetched before the caller can be authorized.
	/// </summary>
	[HttpGet("{id}")]
	public async Task<KeyModel> Get(Guid id)
	{
		var key = await keyService.GetKeyAsync(id);
		await authService.RequirePermissionAsync(User, key, Permissions.KeyReadMetadata);
		return await getModelAsync(key);
	}

	[HttpPost("{id}/custom-csr")]
	public async Task<IssueCustomCsrResponse> IssueCustomCsr(Guid id, [FromBody] IssueCustomCsrRequest request)
	{
		var key = await keyService.GetKeyAsync(id);
		await authService.RequirePermissionAsync(User, key, Permissions.KeyReadMetadata);

		// The request may be null: the digest then falls back to
		// CryptoUtil.DefaultDigestAlgorithm, and the subject is whatever Util.GenerateNameOrNull
		// builds from the subject fields, possibly null. Only KeyReadMetadata is needed to issue
		// the CSR.
		var (csrEncoded, csrInfo) = await keyService.UpdateKeyCsrAsync(
			key, request?.DigestAlgorithm?.ToPki() ?? CryptoUtil.DefaultDigestAlgorithm,
			subject: Util.GenerateNameOrNull(request?.Subject, request?.SubjectName));

		return new IssueCustomCsrResponse
		{
			CsrEncoded = csrEncoded,
			CsrInfo = csrInfo
		};
	}

	[HttpPut("{id}")]
	public async Task<KeyModel> Update(Guid id, [FromBody] UpdateKeyRequest request)
	{
		var key = await keyService.GetKeyAsync(id);
		await authService.RequirePermissionAsync(User, key, Permissions.KeyUpdateDescription);

		var updatedKey = await keyService.UpdateKeyAsync(key, request);
		return await getModelAsync(updatedKey);
	}

	[HttpGet("{id}/parameters")]
	public async Task<KeyParametersModel> GetParameters(Guid id)
	{
		var key = await keyService.GetKeyAsync(id);
		// Unlike most per-key actions, the permission is checked against the key's subscription
		// specifier rather than against the key object.
		await authService.RequirePermissionAsync(User, key.SubscriptionSpecifier, Permissions.KeyUpdateIntegrationSettings);

		return modelConverter.ToParametersModel(key);
	}

	[RequirePermission(Permissions.KeyUpdateIntegrationSettings)]
	[HttpPut("{id}/parameters")]
	public async Task<KeyParametersModel> UpdateParameters(Guid id, [FromBody] KeyParametersModel request)
	{
		var key = await keyService.GetKeyAsync(id);
		// The permission declared by the attribute is asked for again, this time against the
		// subscription named by the loaded key.
		await authService.RequirePermissionAsync(User, key.SubscriptionSpecifier, Permissions.KeyUpdateIntegrationSettings);

		var updatedKey = await keyService.UpdateKeyStoreParametersAsync(key, request);
		return modelConverter.ToParametersModel(updatedKey);
	}

	[HttpPut("{id}/to-sign-hash")]
	public async Task<SignHashResponse> SignHash(Guid id, [FromBody] SignHashRequest request)
	{
		// Empty input is rejected before the lookup, so no key is loaded and no permission is
		// checked for it.
		if (request.Hash.Length == 0)
		{
			throw new ApiException(ErrorCodes.KEY_VALUE_EMPTY, "The hash cannot be empty");
		}

		var key = await keyService.GetKeyAsync(id);
		await authService.RequirePermissionAsync(User, key, Permissions.KeyPerformOperations);

		// A wrong PIN is not an error here: KeyStoreIncorrectPinException is caught and turned
		// into a response, so callers must read PinResult before using the payload.
		try
		{
			var signature = await keyService.SignHashAsync(key, request.Pin, request.Hash, request.DigestAlgorithm.ToPki());
			return new SignHashResponse
			{
				PinResult = getCorrectPinResult(),
				Signature = signature
			};
		}
		catch (KeyStoreIncorrectPinException ex)
		{
			// Carries Success false and the store's PinStatus, with no Signature set.
			return new SignHashResponse
			{
				PinResult = getIncorrectPinResult(ex)
			};
		}
	}

	[HttpPut("{id}/cades")]
	public async Task<SignCadesResponse> SignCades(Guid id, [FromBody] SignCadesRequest request)
	{
		// Same pattern as signing a hash; the optional certificate from the request is passed
		// through to the CMS signing call as is.
		if (request.Data.Length == 0)
		{
			throw new ApiException(ErrorCodes.KEY_VALUE_EMPTY, "The data cannot be empty");
		}

		var key = await keyService.GetKeyAsync(id);
		await authService.RequirePermissionAsync(User, key, Permissions.KeyPerformOperations);

		try
		{
			var cms = await keyService.SignCadesAsync(key, request.Pin, request.Data, request.Certificate);
			return new SignCadesResponse
			{
				PinResult = getCorrectPinResult(),
				Cms = cms
			};
		}
		catch (KeyStoreIncorrectPinException ex)
		{
			return new SignCadesResponse
			{
				PinResult = getIncorrectPinResult(ex)
			};
		}
	}

	[HttpPut("{id}/plaintext")]
	public async Task<CipherAlgorithmAndValueModel> Encrypt(Guid id, [FromBody] EncryptRequest request)
	{
		if (request.Plaintext.Length == 0)
		{
			throw new ApiException(ErrorCodes.KEY_VALUE_EMPTY, "The plaintext cannot be empty");
		}

		var key = await keyService.GetKeyAsync(id);
		// Encryption takes no PIN, so the response has no PIN result, and only KeyReadMetadata is
		// asked for on the key.
		await authService.RequirePermissionAsync(User, key, Permissions.KeyReadMetadata);

		try
		{
			var cipher = await keyService.EncryptAsync(key, request.Algorithm, request.Plaintext);
			return new CipherAlgorithmAndValueModel
			{
				Algorithm = request.Algorithm,
				Value = cipher
			};
		}
		catch (CryptographicException ex)
		{
			// Cryptographic failures from the service become KEY_INVALID_PARAMETERS, keeping the
			// original exception as the inner one.
			throw new ApiException(ErrorCodes.KEY_INVALID_PARAMETERS, "The cryptographic parameters are invalid", null, ex);
		}
	}

	[HttpPut("{id}/symmetric-plaintext")]
	public async Task<SymmetricEncryptResponse> EncryptAes(Guid id, [FromBody] SymmetricEncryptRequest request)
	{
		if (request.Plaintext.Length == 0)
		{
			throw new ApiException(ErrorCodes.KEY_VALUE_EMPTY, "The plaintext cannot be empty");
		}

		// Both plaintext and IV must be non-empty; the IV's exact length is left for the service
		// and the cryptographic layer to judge.
		if (request.IV.Length == 0)
		{
			throw new ApiException(ErrorCodes.KEY_VALUE_EMPTY, "The IV value cannot be empty");
		}

		var key = await keyService.GetKeyAsync(id);
		await authService.RequirePermissionAsync(User, key, Permissions.KeyPerformOperations);

		try
		{
			var cipher = await keyService.EncryptAesAsync(key, request.Plaintext, request.IV, request.Pin);
			return new SymmetricEncryptResponse
			{
				PinResult = getCorrectPinResult(),
				Cipher = cipher
			};
		}
		catch (KeyStoreIncorrectPinException ex)
		{
			// The wrong-PIN branch is caught before the cryptographic one, so a PIN failure is
			// always reported through PinResult rather than as an error.
			return new SymmetricEncryptResponse
			{
				PinResult = getIncorrectPinResult(ex)
			};
		}
		catch (CryptographicException ex)
		{
			throw new ApiException(ErrorCodes.KEY_INVALID_PARAMETERS, "The cryptographic parameters are invalid", null, ex);
		}
	}

	[HttpGet("{id}/idn/{cpf}")]
	public async Task<ComputeIdnResponse> ComputeIdn(Guid id, string cpf)
	{
		var key = await keyService.GetKeyAsync(id);
		await authService.RequirePermissionAsync(User, key, Permissions.KeyPerformOperations);

		var idn = await keyService.GetIdnAsync(key, cpf);
		return new ComputeIdnResponse()
		{
			Cpf = cpf,
			Idn = idn
		};
	}

	[HttpPut("{id}/ciphertext")]
	public async Task<DecryptResponse> Decrypt(Guid id, [FromBody] DecryptRequest request)
	{
		// Only the cipher's value bytes are checked here; the cipher model, with its algorithm, is
		// forwarded whole to the service.
		if (request.Cipher.Value.Length == 0)
		{
			throw new ApiException(ErrorCodes.KEY_VALUE_EMPTY, "The cipher value cannot be empty");
		}

		var key = await keyService.GetKeyAsync(id);
		await authService.RequirePermissionAsync(User, key, Permissions.KeyPerformOperations);

		try
		{
			var plaintext = await keyService.DecryptAsync(key, request.Pin, request.Cipher);
			return new DecryptResponse
			{
				PinResult = getCorrectPinResult(),
				Plaintext = plaintext
			};
		}
		catch (KeyStoreIncorrectPinException ex)
		{
			return new DecryptResponse
			{
				PinResult = getIncorrectPinResult(ex)
			};
		}
		catch (CryptographicException ex)
		{
			throw new ApiException(ErrorCodes.KEY_INVALID_PARAMETERS, "The cryptographic parameters are invalid", null, ex);
		}
	}

	[HttpPut("{id}/symmetric-ciphertext")]
	public async Task<DecryptResponse> DecryptAes(Guid id, [FromBody] SymmetricDecryptRequest request)
	{
		if (request.Cipher.Length == 0)
		{
			throw new ApiException(ErrorCodes.KEY_VALUE_EMPTY, "The cipher value cannot be empty");
		}

		if (request.IV.Length == 0)
		{
			throw new ApiException(ErrorCodes.KEY_VALUE_EMPTY, "The IV value cannot be empty");
		}

		var key = await keyService.GetKeyAsync(id);
		await authService.RequirePermissionAsync(User, key, Permissions.KeyPerformOperations);

		try
		{
			// The whole request, including PIN, cipher and IV, is handed to the service rather
			// than its separate fields.
			var plaintext = await keyService.DecryptAesAsync(key, request);
			return new DecryptResponse
			{
				PinResult = getCorrectPinResult(),
				Plaintext = plaintext
			};
		}
		catch (KeyStoreIncorrectPinException ex)
		{
			return new DecryptResponse
			{
				PinResult = getIncorrectPinResult(ex)
			};
		}
		catch (CryptographicException ex)
		{
			throw new ApiException(ErrorCodes.KEY_INVALID_PARAMETERS, "The cryptographic parameters are invalid", null, ex);
		}
	}

	[HttpPut("{id}/ciphertext-batch")]
	public async Task<DecryptBatchResponse> DecryptBatch(Guid id, [FromBody] DecryptBatchRequest request)
	{
		// An empty list and any empty entry are both rejected before the key lookup; a single
		// empty value fails the whole batch.
		if (request.Ciphers.Count == 0)
		{
			throw new ApiException(ErrorCodes.KEY_VALUE_EMPTY, "The ciphers list cannot be empty");
		}

		if (request.Ciphers.Any(c => c.Value.Length == 0))
		{
			throw new ApiException(ErrorCodes.KEY_VALUE_EMPTY, "The ciphers list cannot contain empty values");
		}

		var key = await keyService.GetKeyAsync(id);
		await authService.RequirePermissionAsync(User, key, Permissions.KeyPerformOperations);

		try
		{
			var plaintexts = await keyService.DecryptBatchAsync(key, request.Pin, request.Ciphers);
			return new DecryptBatchResponse
			{
				PinResult = getCorrectPinResult(),
				Plaintexts = plaintexts
			};
		}
		catch (KeyStoreIncorrectPinException ex)
		{
			// A wrong PIN yields no plaintexts at all, even for ciphers that would have decrypted.
			return new DecryptBatchResponse
			{
				PinResult = getIncorrectPinResult(ex)
			};
		}
		catch (CryptographicException ex)
		{
			throw new ApiException(ErrorCodes.KEY_INVALID_PARAMETERS, "The cryptographic parameters are invalid", null, ex);
		}
	}

	[HttpDelete("{id}")]
	public async Task Delete(Guid id)
	{
		var key = await keyService.GetKeyAsync(id);
		// Deleting needs KeyApprovePurge on the loaded key, and always passes the fixed reason
		// CannotPerformOperationsAnymore together with a true flag.
		await authService.RequirePermissionAsync(User, key, Permissions.KeyApprovePurge);
		await keyService.DeleteKeyAsync(key, KeyDeletionReasons.CannotPerformOperationsAnymore, true);
	}

	[HttpGet]
	[Route("name-availability")]
	public async Task<bool> CheckNameAvailability(string name)
	 => await keyService.IsKeyNameAvailableAsync(name);

	/// <summary>
	/// Shared by the create, import, register, get and update actions so they all return the same
	/// shape of model.
	/// </summary>
	private async Task<KeyModel> getModelAsync(SigningKey key)
	{
		var canDelete = await keyService.GetCanDeleteKeyAsync(key);
		var associatedCA = await entitiesRepository.GetCAAssociatedToKeyAsync(key);
		// The CSR store is read only when the key records a CSR checksum; a null or empty checksum
		// leaves csr null without touching the store.
		var csr = string.IsNullOrEmpty(key.CsrChecksum) ? null : await keyCsrStore.GetCsrAsync(key);
		return modelConverter.ToModel(key, associatedCA, csr, canDelete);
	}

	/// <summary>
	/// Built fresh for each response; only Success is set, leaving Status at its default.
	/// </summary>
	private PinResult getCorrectPinResult() => new()
	{
		Success = true
	};

	/// <summary>
	/// Copies the PIN status reported by the key store so the caller can see the state of the PIN
	/// after the failed attempt.
	/// </summary>
	private PinResult getIncorrectPinResult(KeyStoreIncorrectPinException ex) => new()
	{
		Success = false,
		Status = ex.PinStatus
	};
}
