/*
 * Runs certificate authentication by having a client sign a fresh 16-byte random nonce with the
 * certificate's key. prepareAsync builds a StateData holding the nonce, subscription, security
 * context, revocation policy and expiry. The public prepare methods hand it back in one of three
 * ways: encrypted by the data protector, wrapped in a token, or stored as an AuthenticationState
 * entity. Each completion path recovers that StateData, decodes the certificate and funnels into
 * completeAsync, which checks expiry, the signature, certificate validity and nonce reuse before
 * recording the nonce as used. The legacy paths turn some failures into ApiExceptions and delete
 * the stored state entity on return.
 */
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authentication;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.RemoteSignature;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RT.Comb;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services;

public class CertificateAuthenticationService
{
	/// <summary>
	/// Everything completion needs travels in this object, serialized to JSON with short property
	/// names so the protected state string stays small.
	/// </summary>
	private class StateData
	{
		[JsonProperty("sub")]
		public Guid SubscriptionId { get; set; }

		[JsonProperty("sc")]
		public Guid SecurityContextId { get; set; }

		[JsonProperty("irs")]
		public bool IgnoreRevocationStatusUnknown { get; set; }

		[JsonProperty("n")]
		public byte[] Nonce { get; set; }

		[JsonIgnore]
		public string NonceHex => EngineUtil.ConvertToHexString(Nonce);

		[JsonIgnore]
		public DateTimeOffset ExpiresOn { get; set; }

		/// <summary>
		/// The expiry is serialized as UTC ticks, and the setter rebuilds it with a zero offset, so
		/// a deserialized ExpiresOn is always UTC. Comparisons with DateTimeOffset.Now compare
		/// instants, so the offset does not change the result.
		/// </summary>
		[JsonProperty("exp")]
		public long ExpiresOnUtcTicks
		{
			get => ExpiresOn.UtcTicks;
			set => ExpiresOn = new DateTimeOffset(value, TimeSpan.Zero);
		}

		public string Serialize() => JsonConvert.SerializeObject(this);

		public static StateData Deserialize(string s) =>  JsonConvert.DeserializeObject<StateData>(s);
	}

	/// <summary>
	/// The same digest drives the requested RSA signature algorithm, signature verification and
	/// ToSignHash, so changing it affects all three consistently.
	/// </summary>
	private static readonly DigestAlgorithm DigestAlg = DigestAlgorithm.SHA256;

	private IOptions<AppGeneralConfig> appConfig;
	private SecurityContextService securityContextService;
	private EntitiesRepository entitiesRepository;
	private TrustArbitratorProvider trustArbitratorProvider;
	private SubscriptionCache subscriptionCache;
	private RequestContext requestContext;
	private IDataProtectionProvider dataProtectionProvider;
	private ICombProvider combProvider;
	private RemoteTokenProvider remoteTokenProvider;
	private CertificatesRepository certificatesRepository;
	private TransactionService transactionService;
	private TransactionLimitingService transactionLimitingService;
	private PkiContext pkiContext;

	private readonly RandomNumberGenerator randomNumberGenerator;

	public CertificateAuthenticationService(IOptions<AppGeneralConfig> appConfig,
		SecurityContextService securityContextService, EntitiesRepository entitiesRepository,
		TrustArbitratorProvider trustArbitratorProvider, SubscriptionCache subscriptionCache,
		RequestContext requestContext, IDataProtectionProvider dataProtectionProvider,
		ICombProvider combProvider, RemoteTokenProvider remoteTokenProvider,
		CertificatesRepository certificatesRepository, TransactionService transactionService,
		TransactionLimitingService transactionLimitingService, PkiContext pkiContext)
	{
		this.appConfig = appConfig;
		this.securityContextService = securityContextService;
		this.entitiesRepository = entitiesRepository;
		this.trustArbitratorProvider = trustArbitratorProvider;
		this.subscriptionCache = subscriptionCache;
		this.requestContext = requestContext;
		this.dataProtectionProvider = dataProtectionProvider;
		this.combProvider = combProvider;
		this.remoteTokenProvider = remoteTokenProvider;
		this.certificatesRepository = certificatesRepository;
		this.transactionService = transactionService;
		this.transactionLimitingService = transactionLimitingService;
		this.pkiContext = pkiContext;
		// One generator per service instance supplies every nonce.
		randomNumberGenerator = RandomNumberGenerator.Create();
	}

	public async Task<AuthenticationState> GetRemoteStateAsync(byte[] nonce)
	{
		string nonceStr = EngineUtil.ConvertToHexString(nonce);
		// Nonces are stored as hex, so the raw bytes are hex-encoded before the lookup; a missing
		// state becomes a NotFound ApiException.
		return await entitiesRepository.GetAuthenticationStateByNonceAsync(nonceStr) ?? throw new ApiException(ErrorCodesV2.NotFound, "No authentication was found with nonce " + nonceStr);
	}

	public async Task<RemoteSignatureParametersAndState> PrepareAsync(Guid? securityContextId,
		bool? ignoreRevocationStatusUnknown)
	{
		var (remoteSignatureParams, stateData) = await prepareAsync(securityContextId, ignoreRevocationStatusUnknown);
		// The client gets the StateData JSON protected by the data protector and must return it
		// unchanged to CompleteAsync; any tampering makes Unprotect fail.
		return new RemoteSignatureParametersAndState(remoteSignatureParams, getStateProtector().Protect(stateData.Serialize()));
	}

	private async Task<(RemoteSignatureParameters, StateData)> prepareAsync(Guid? securityContextId, bool? ignoreRevocationStatusUnknown)
	{
		// This must run before RequestSubscription.Value is read on the next line.
		requestContext.EnsureNormalSubscriptionSpecified();
		var sub = await subscriptionCache.GetAsync(requestContext.RequestSubscription.Value.NormalSubscriptionId);

		var securityContext = await securityContextService.GetForRequestAsync(securityContextId);
		// The limit is checked here and again in completeAsync, so reaching it between the two
		// steps still blocks completion.
		await transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.CertificateAuthenticationWithNonce);

		var nonce = new byte[16];
		randomNumberGenerator.GetBytes(nonce);
		// For revocation, an explicit argument wins, then the subscription default, then the app
		// config. With a null argument, a null subscription value and a config value of true, the
		// result is true.
		var stateData = new StateData
		{
			SubscriptionId = sub.Id,
			SecurityContextId = securityContext.Id,
			IgnoreRevocationStatusUnknown = ignoreRevocationStatusUnknown ?? sub.IgnoreRevocationStatusUnknownByDefault ?? appConfig.Value.IgnoreRevocationStatusUnknownByDefault,
			Nonce = nonce,
			ExpiresOn = DateTime.Now + appConfig.Value.RemoteSignatureTimeout
		};

		var sigAlg = PKAlgorithm.RSA.GetSignatureAlgorithm(DigestAlg);
		// The client is asked to sign the raw nonce bytes with RSA over SHA-256.
		var remoteSignatureParams = RemoteSignatureParameters.CreateFromToSignData(nonce, sigAlg);
		return (remoteSignatureParams, stateData);
	}

	public async Task<(AuthenticationFailures?, PKCertificate, ValidationResults)> CompleteAsync(string state, byte[] certificateContent, byte[] signature)
	{
		var stateData = StateData.Deserialize(getStateProtector().Unprotect(state));
		var certObj = await pkiContext.DecodePKCertificateExternalAsync(certificateContent, true);
		var certEntity = await certificatesRepository.GetOrCreateEntityAsync(certObj);
		var (authFailure, validationResults) = await completeAsync(stateData, certObj, signature);
		return (authFailure, certObj, validationResults);
	}

	/// <summary>
	/// Expiry, an invalid certificate and a reused nonce come back as failure values, while a bad
	/// signature throws. Only full success consumes the nonce and saves.
	/// </summary>
	private async Task<(AuthenticationFailures?, ValidationResults)> completeAsync(StateData stateData, PKCertificate cert, byte[] signature)
	{
		await transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.CertificateAuthenticationWithNonce);

		// This early expiry check skips signature and chain validation for stale states.
		if (DateTimeOffset.Now > stateData.ExpiresOn) {
			return (AuthenticationFailures.Expired, null);
		}

		// The signature is verified against the nonce using the certificate's own public key,
		// which proves possession of the private key.
		if (!cert.GetSignatureCsp(DigestAlg).VerifyData(stateData.Nonce, signature)) {
			throw new ApiException(ErrorCodesV2.Client_InvalidSignature, "The given signature does not match the hash to be signed");
		}

		var trustArbitrator = await trustArbitratorProvider.CreateFromSecurityContextAsync(stateData.SecurityContextId);
		var valOpts = new CertificateValidationOptions(trustArbitrator);
		// When requested, an unknown revocation status no longer makes the certificate invalid.
		if (stateData.IgnoreRevocationStatusUnknown) {
			valOpts.SetFailureLevel(ValidationItemTypes.CertificateRevocationStatusUnknown, ValidationFailureLevels.Ignore);
		}
		var vr = cert.Validate(valOpts);

		if (!vr.IsValid) {
			return (AuthenticationFailures.InvalidCertificate, vr);
		}

		string nonceHex = EngineUtil.ConvertToHexString(stateData.Nonce);
		// Reuse is tracked by the nonce's hex string, so a state can be completed once while its
		// UsedNonce record exists.
		bool nonceUsed = await entitiesRepository.CheckNonceUsedRecentlyAsync(nonceHex);
		if (nonceUsed) {
			return (AuthenticationFailures.NonceAlreadyUsed, null);
		}

		// Time passes during validation and the lookup, so expiry is checked again right before
		// the nonce is consumed.
		if (DateTimeOffset.Now > stateData.ExpiresOn) {
			return (AuthenticationFailures.Expired, null);
		}

		// The used-nonce record only needs to last until expiry, since any later attempt fails the
		// expiry check anyway.
		entitiesRepository.AddEntity(new UsedNonce
		{
			Value = nonceHex,
			KeepUntil = stateData.ExpiresOn
		});

		transactionService.RegisterCertificateAuthentication(cert);
		// One save persists the used nonce together with any other changes pending in the
		// repository.
		await entitiesRepository.SaveChangesAsync();

		return (null, vr);
	}

	public async Task<(string, RemoteSignatureParameters)> LegacyPrepareAsync(Guid securityContextId,
		bool? ignoreRevocationStatusUnknown)
	{
		var (remoteSignatureParams, stateData) = await prepareAsync(securityContextId, ignoreRevocationStatusUnknown);
		// This legacy variant passes the protected state through the token provider instead of
		// returning it directly.
		var sanitizedToken = remoteTokenProvider.IssueAuthentication(getStateProtector().Protect(stateData.Serialize()));
		return (sanitizedToken, remoteSignatureParams);
	}

	/// <summary>
	/// This variant keeps the state server-side and returns only the nonce. Passing null, null
	/// means the request's default security context and the default revocation policy apply.
	/// </summary>
	public async Task<byte[]> LegacyPrepareAsync()
	{
		var (_, stateData) = await prepareAsync(null, null);
		createStateEntity(stateData);
		await entitiesRepository.SaveChangesAsync();
		return stateData.Nonce;
	}

	public async Task<(PKCertificate, ValidationResults)> CompleteV1Async(AuthenticationState remoteState)
	{
		// This path uses the signature and certificate already stored on the state entity, so both
		// must have been set earlier.
		if (remoteState.Signature == null) {
			throw new ApiException(ErrorCodesV2.Client_MissingSignature, "The client's signature was not set");
		}
		var stateData = StateData.Deserialize(remoteState.SerializedData);
		var certObj = await pkiContext.GetRequiredPKCertificateAsync((remoteState.Certificate ?? throw new Exception("The client's signature was set, but not their certificate content")).Id, true);

		return await legacyCompleteAsync(remoteState, stateData, certObj, remoteState.Signature);
	}

	public async Task<(PKCertificate, ValidationResults)> CompleteV1Async(AuthenticationState remoteState, byte[] certificateContent, byte[] signature)
	{
		var stateData = StateData.Deserialize(remoteState.SerializedData);
		var certObj = await pkiContext.DecodePKCertificateExternalAsync(certificateContent, true);

		// when using API V1, the certificate is also stored in the cert store
		var certEntity = await certificatesRepository.GetOrCreateEntityAsync(certObj);

		return await legacyCompleteAsync(remoteState, stateData, certObj, signature);
	}

	public async Task<(PKCertificate, ValidationResults)> CompleteV0Async(AuthenticationState remoteState, AuthenticationPostRequest request)
	{
		var stateData = StateData.Deserialize(remoteState.SerializedData);
		// V0 takes the security context and revocation flag from the request instead of the stored
		// state. A missing flag means false, not the subscription default.
		stateData.SecurityContextId = request.SecurityContextId;
		stateData.IgnoreRevocationStatusUnknown = request.IgnoreRevocationStatusUnknown.GetValueOrDefault();
		var certObj = await pkiContext.DecodePKCertificateExternalAsync(request.Certificate, true);

		// when using API V0, the certificate is also stored in the cert store
		var certEntity = await certificatesRepository.GetOrCreateEntityAsync(certObj);

		return await legacyCompleteAsync(remoteState, stateData, certObj, request.Signature);
	}

	/// <summary>
	/// Only Expired and NonceAlreadyUsed are thrown here. An invalid certificate is returned with
	/// its validation results, and the state entity is still deleted.
	/// </summary>
	private async Task<(PKCertificate, ValidationResults)> legacyCompleteAsync(AuthenticationState stateEntity, StateData stateData, PKCertificate cert, byte[] signature)
	{
		var (authFailure, vr) = await completeAsync(stateData, cert, signature);
		if (authFailure == AuthenticationFailures.Expired) {
			throw new ApiException(ErrorCodesV2.Client_SignatureExpired, "This public key authentication has expired");
		}
		else if (authFailure == AuthenticationFailures.NonceAlreadyUsed) {
			throw new ApiException(ErrorCodesV2.Client_NonceAlreadyUsed, "This nonce has already been used");
		}

		entitiesRepository.DeleteEntity(stateEntity);
		await entitiesRepository.SaveChangesAsync();
		return (cert, vr);
	}

	/// <summary>
	/// The token is first resolved to the protected state string, then handled like a direct state.
	/// </summary>
	public Task<AuthenticationState> GetOrCreateStateFromTokenAsync(string token) => GetOrCreateStateAsync(remoteTokenProvider.GetAuthenticationState(token));

	public async Task<AuthenticationState> GetOrCreateStateAsync(string state)
	{
		string unprotectedState = getStateProtector().Unprotect(state);
		var stateData = StateData.Deserialize(unprotectedState);
		// Looking up by nonce hex lets repeated calls reuse one entity. A newly created entity is
		// only added to the repository, not saved here.
		var stateEntity = await entitiesRepository.GetAuthenticationStateByNonceAsync(stateData.NonceHex);
		if (stateEntity == null) {
			stateEntity = createStateEntity(stateData);
		}
		return stateEntity;
	}

	private AuthenticationState createStateEntity(StateData stateData)
	{
		// ToSignHash is the SHA-256 digest of the nonce, stored with its algorithm for clients
		// that sign a precomputed hash.
		var toSignHash = computeToSignHash(stateData.Nonce);
		var stateEntity = new AuthenticationState
		{
			Id = combProvider.Create(),
			Nonce = stateData.NonceHex,
			KeepUntil = stateData.ExpiresOn,
			SerializedData = stateData.Serialize(),
			ToSignHash = toSignHash.Value,
			DigestAlgorithm = toSignHash.Algorithm,
			SubscriptionId = stateData.SubscriptionId
		};
		entitiesRepository.AddEntity(stateEntity);
		return stateEntity;
	}

	/// <summary>
	/// Returns the nonce in the same hex form used for storage and reuse checks, without touching
	/// the repository.
	/// </summary>
	public string GetNonceByState(string state)
	{
		string unprotectedState = getStateProtector().Unprotect(state);
		var stateData = StateData.Deserialize(unprotectedState);
		return EngineUtil.ConvertToHexString(stateData.Nonce);
	}

	private DigestAlgorithmAndValue computeToSignHash(byte[] nonce)
	{
		byte[] toSignHash = DigestAlg.ComputeHash(nonce);
		return new DigestAlgorithmAndValue(DigestAlg, toSignHash);
	}

	/// <summary>
	/// Every protect and unprotect call goes through this one protector purpose, so states
	/// protected by one method can be read by the others.
	/// </summary>
	private IDataProtector getStateProtector() => dataProtectionProvider.CreateAuthenticationStateProtector();
}
