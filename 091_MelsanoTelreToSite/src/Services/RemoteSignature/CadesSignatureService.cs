/*
 * Creates CAdES signatures in two calls and opens existing CMS signatures to describe or validate
 * them. PrepareAsync builds a signer from the request, takes the bytes the remote key must sign
 * and stores them in blob storage, returning only the blob id as serialized state. CompleteAsync
 * rebuilds the same signer from the same parameters, reloads those bytes and attaches the
 * signature value it is given. Both phases go through getSignerAsync, which picks the data source
 * and gets the policy and any timestamp tier from getSignaturePolicyAsync. The OpenAsync overloads
 * differ only in how detached data is supplied, and then share openAsync, which validates only
 * when options are passed.
 */
using System.Linq;
using System.Threading;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Services.RemoteSignature {
	/// <summary>
	/// Two-phase remote CAdES signing, in the way of the PAdES and XAdES services: Prepare stores
	/// the bytes to sign and returns their blob id as state; Complete reads them back and attaches
	/// the remote signature value. Also opens and validates CMS signatures, attached or detached.
	/// </summary>
	public class CadesSignatureService : ISignatureService {
		private readonly SignatureSubjectResolver signatureSubjectResolver;
		/// <summary>
		/// Holds the to-sign bytes between the two phases, and is also where the last signed file
		/// of an already signed subject is read from.
		/// </summary>
		private readonly BlobStorage blobStorage;
		private readonly TimestampService timestampService;
		/// <summary>
		/// Read only when the request names no policy, to choose the default one.
		/// </summary>
		private readonly IOptions<AppGeneralConfig> appGeneralConfig;
		private readonly ModelConverter modelConverter;
		private readonly PkiModelConverter pkiModelConverter;
		private readonly TrustArbitratorProvider trustArbitratorProvider;
		private readonly TransactionLimitingService transactionLimitingService;

		public CadesSignatureService(SignatureSubjectResolver signatureSubjectResolver, BlobStorage blobStorage, TimestampService timestampService, IOptions<AppGeneralConfig> appGeneralConfig, ModelConverter modelConverter, PkiModelConverter pkiModelConverter, TrustArbitratorProvider trustArbitratorProvider, TransactionLimitingService transactionLimitingService) {
			this.signatureSubjectResolver = signatureSubjectResolver;
			this.blobStorage = blobStorage;
			this.timestampService = timestampService;
			this.appGeneralConfig = appGeneralConfig;
			this.modelConverter = modelConverter;
			this.pkiModelConverter = pkiModelConverter;
			this.trustArbitratorProvider = trustArbitratorProvider;
			this.transactionLimitingService = transactionLimitingService;
		}

		public bool CanOpenDataFile => true;

		public bool CanExtractEncapsulatedContent => true;

		/// <summary>
		/// Cancellation is checked before and after the signer work only; the blob write below is
		/// not given the token.
		/// </summary>
		public async Task<RemoteSignatureParametersAndState> PrepareAsync(SignatureParameters parameters, CancellationToken ct) {
			ct.ThrowIfCancellationRequested();
			RemoteSignatureParameters toSign;
			// The signer is disposed as soon as the to-sign bytes are taken; only toSign leaves
			// this block.
			using (var signer = await getSignerAsync(parameters)) {
				if (parameters.AttributeCertificate != null) {
					signer.AddAttributeCertificate(parameters.AttributeCertificate);
				}
				toSign = signer.GetToSign();
			}
			ct.ThrowIfCancellationRequested();

			// Each prepare gets its own blob, so concurrent signings don't overwrite each other's
			// bytes.
			var toSignBlobId = Guid.NewGuid();
			await blobStorage.PutAsync(BlobStorageFolders.TransferDatas, toSignBlobId, toSign.Data);
			// The state carries only the blob id; the bytes stay in storage until CompleteAsync
			// reads them.
			var state = new CadesSignatureState { ToSignBytesBlobId = toSignBlobId };
			return new RemoteSignatureParametersAndState(toSign, state.Serialize());
		}

		/// <summary>
		/// Takes no cancellation token. The state must be the string PrepareAsync returned, and the
		/// parameters must match that call, because the signer is rebuilt from them.
		/// </summary>
		public async Task CompleteAsync(SignatureParameters parameters, string state, byte[] signature, Stream outStream) {
			var stateObj = CadesSignatureState.Deserialize(state);
			var toSignBytes = await blobStorage.GetAsync(BlobStorageFolders.TransferDatas, stateObj.ToSignBytesBlobId);
			// The signer is rebuilt from the same parameters Prepare used, so the signed
			// attributes match the bytes the remote signer signed.
			using var signer = await getSignerAsync(parameters);
			// Must mirror PrepareAsync: an attribute certificate added in one phase but not the
			// other would change what the signature covers.
			if (parameters.AttributeCertificate != null) {
				signer.AddAttributeCertificate(parameters.AttributeCertificate);
			}
			// Pairs the remote value with the bytes stored at prepare time rather than with bytes
			// computed again here.
			signer.SetPrecomputedSignature(signature, toSignBytes);
			signer.ComputeSignature();
			signer.WriteSignature(outStream);
		}

		public Task<ExtendArchivalSignatureResult> ExtendArchivalAsync(SignatureSubject subject, SubscriptionTrustArbitrator trustArbitrator, int minDaysToExtend) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Used by both phases, so its choices of data source, encapsulation, policy and timestamp
		/// must come out the same both times. When the policy needs a timestamp, the transaction
		/// limit check runs on each call, for prepare and complete alike.
		/// </summary>
		private async Task<CadesSigner> getSignerAsync(SignatureParameters parameters) {
			var cms = parameters.Options.Cms;
			var (policy, timestampTier) = await getSignaturePolicyAsync(parameters.Policy, parameters.TrustArbitrator, parameters.Options.IgnoreRevocationStatusUnknown);
			var signer = new CadesSigner();
			// A null cms, null DataHashes or an empty list all fall through to the file branch.
			if (cms?.DataHashes?.Any() ?? false) {
				// Only the hashes of the data are known: the signature is necessarily detached.
				var hash = pkiModelConverter.ToPki(cms.DataHashes.First());
				// Only the first supplied hash is used and the rest are ignored; encapsulation is
				// never set in this branch.
				signer.SetDataDigestToSign(hash.Algorithm, hash.Value);
			} else {
				var bytes = await readToSignFileAsync(parameters.Subject);
				// The flag is nullable. Only an explicit true co-signs; null or false signs the
				// bytes as plain data.
				if (parameters.Options.SubjectIsCmsToCoSign == true) {
					signer.SetSignatureToCoSign(bytes);
				} else {
					signer.SetDataToSign(bytes);
				}
				// Example: with cms null, Detached reads as false, so SetEncapsulatedContent(true)
				// is called and the content is embedded. Only an explicit Detached = true leaves
				// it out.
				signer.SetEncapsulatedContent(!(cms?.Detached ?? false));
			}
			signer.SetSigningCertificate(parameters.Certificate);
			signer.SetPolicy(policy);
			// timestampTier is non-null only for policies that require a timestamp, such as
			// AdrTempo or a WithTime default.
			if (timestampTier != null) {
				// The limit is checked before a requester is obtained, so a caller at its limit
				// fails here and no timestamp is requested.
				await transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.TimestampWithRevocationInfo);
				signer.SetTimestampRequester(await timestampService.GetTimestampRequesterAsync(timestampTier.Value));
			}
			return signer;
		}

		/// <summary>
		/// Reads the whole file into memory; the returned array is exactly what the signer is
		/// given.
		/// </summary>
		private async Task<byte[]> readToSignFileAsync(SignatureSubject subject) {
			// A subject already signed is co-signed on its last signed file.
			using var stream = subject.IsDocumentOrSignature && subject.DocumentOrSignatureDocument.IsSigned
				? await blobStorage.OpenReadAsync(BlobStorageFolders.SignedFiles, subject.DocumentOrSignatureDocument.LastSignatureId.Value)
				: await signatureSubjectResolver.OpenReadToSignFileAsync(subject);
			using var buffer = new MemoryStream();
			await stream.CopyToAsync(buffer);
			return buffer.ToArray();
		}

		/// <summary>
		/// Maps the requested policy id, or the configured default when there is none, to a mapper
		/// and says whether a timestamp tier is needed. Example: AdrBasicaWithoutCrls gives the ADR
		/// Básica mapper with includeCrls false and no timestamp, and uses the caller's trust
		/// arbitrator or one created from the policy.
		/// </summary>
		private async Task<(ICadesPolicyMapper policy, Guid? timestampTier)> getSignaturePolicyAsync(SignaturePolicy policy, SubscriptionTrustArbitrator trustArbitrator, bool ignoreRevocationStatusUnknown) {
			// A policy of another signature type is refused before any mapping.
			policy?.EnsureIsOfType(SignatureTypes.Cades);
			var policyId = policy?.Id;
			var timestampingRequired = false;
			var isOverrideTrustArbitrator = false;
			// Null leaves CRL inclusion unset on the final wrapper; only the ids without CRLs set
			// it to false.
			bool? includeCrls = null;
			ICadesPolicyMapper policyMapper;
			// Default path: Basic needs no timestamp, WithTime requires one, and any other
			// configured value throws.
			if (policyId == null) {
				switch (appGeneralConfig.Value.DefaultSignaturePolicy) {
					case SignaturePolicies.Basic:
						policyMapper = CadesPoliciesForGeneration.GetCadesBasic();
						break;
					case SignaturePolicies.WithTime:
						policyMapper = CadesPoliciesForGeneration.GetCadesT();
						timestampingRequired = true;
						break;
					default:
						throw new NotSupportedException($"Signature policy not supported: {appGeneralConfig.Value.DefaultSignaturePolicy}");
				}
			} else if (policyId == StandardCadesSignaturePolicies.CadesBes) {
				policyMapper = new CadesPolicyWrapper(() => CadesPolicySpec.GetCadesBes(null));
				// The BES-based ids bring no trust settings of their own, so they require the
				// caller's trust arbitrator, which is checked below.
				isOverrideTrustArbitrator = true;
			} else if (policyId == StandardCadesSignaturePolicies.CadesBesWithSigningTimeAndNoCrls) {
				policyMapper = new CadesPolicyWrapper(() => CadesPolicySpec.GetCadesBes(null));
				includeCrls = false;
				isOverrideTrustArbitrator = true;
			} else if (policyId == StandardCadesSignaturePolicies.CmsPermissive) {
				// Same BES base, but missing, unknown or forbidden attributes and any algorithm
				// are accepted.
				policyMapper = new CadesPolicyWrapper(() => CadesPolicySpec.GetCadesBes(null)) {
					IgnoreRequiredAttributesMissing = true,
					IgnoreUnknownAttributesPresent = true,
					IgnoreForbiddenAttributesPresent = true,
					TrustAllAlgorithms = true,
				};
				isOverrideTrustArbitrator = true;
			} else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrBasica) {
				policyMapper = CadesPoliciesForGeneration.GetPkiBrazilAdrBasica();
			} else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrBasicaWithoutCrls) {
				policyMapper = CadesPoliciesForGeneration.GetPkiBrazilAdrBasica();
				includeCrls = false;
			} else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrTempo) {
				policyMapper = CadesPoliciesForGeneration.GetPkiBrazilAdrTempo();
				timestampingRequired = true;
			} else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrCompleta) {
				policyMapper = CadesPoliciesForGeneration.GetPkiBrazilAdrCompleta();
				timestampingRequired = true;
			} else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrArquivamento) {
				policyMapper = CadesPoliciesForGeneration.GetPkiBrazilAdrArquivamento();
				timestampingRequired = true;
			} else {
				throw new NotSupportedException($"Unsupported signature policy: {policyId}");
			}
			// Only the BES and permissive ids set the flag. Those branches run only when policy.Id
			// matched, so policy is non-null in the message.
			if (isOverrideTrustArbitrator && trustArbitrator == null) {
				throw new Classes.ApiException(ErrorCodesV2.SecurityContextNotFound, $"The signature policy {policy.Id} requires a security context");
			}
			// The caller's arbitrator wins; otherwise one is created from the policy. Whichever is
			// used also decides the timestamp tier.
			trustArbitrator = trustArbitrator ?? await trustArbitratorProvider.CreateFromPolicyAsync(policy);
			Guid? timestampTier = timestampingRequired ? trustArbitratorProvider.GetTimestampTier(trustArbitrator) : null;
			// The mapper is wrapped once more so the arbitrator, the revocation leniency and the
			// CRL choice apply whichever branch chose it.
			return (new CadesPolicyWrapper(policyMapper) {
				OverrideTrustArbitrator = trustArbitrator,
				IgnoreRevocationStatusUnknown = ignoreRevocationStatusUnknown,
				IncludeCrlsInSignedData = includeCrls,
			}, timestampTier);
		}

		/// <summary>
		/// No external data or hashes are set, so only content inside the CMS is available to it.
		/// </summary>
		public Task<OpenSignatureResult> OpenAsync(Stream stream, SignatureValidationOptions validationOptions)
			=> openAsync(CadesSignature.Open(stream), validationOptions);

		/// <summary>
		/// The data stream is handed to the signature object here and is not read at this point.
		/// </summary>
		public Task<OpenSignatureResult> OpenAsync(Stream stream, Stream dataFileStream, SignatureValidationOptions validationOptions) {
			var signature = CadesSignature.Open(stream);
			signature.SetExternalData(dataFileStream);
			return openAsync(signature, validationOptions);
		}

		/// <summary>
		/// Every supplied hash is registered; an empty sequence registers none.
		/// </summary>
		public Task<OpenSignatureResult> OpenAsync(Stream stream, IEnumerable<DigestAlgorithmAndValue> dataHashes, SignatureValidationOptions validationOptions) {
			var signature = CadesSignature.Open(stream);
			foreach (var hash in dataHashes) {
				signature.SetExternalDataDigest(hash.Algorithm, hash.Value);
			}
			return openAsync(signature, validationOptions);
		}

		/// <summary>
		/// With null options the signers are only described. Otherwise they are validated, and each
		/// signer's result is looked up by its signer info.
		/// </summary>
		private async Task<OpenSignatureResult> openAsync(CadesSignature signature, SignatureValidationOptions validationOptions) {
			var result = new OpenSignatureResult {
				HasEncapsulatedContent = signature.HasEncapsulatedContent,
			};
			if (validationOptions == null) {
				result.Signers = signature.Signers.ConvertAll(s => toModel(s, null));
			} else {
				var policy = await getValidationPoliciesAsync(validationOptions);
				var validationResults = signature.ValidateSignatures(policy, validationOptions.TrustUncertifiedSigningTime, validationOptions.MaxSignaturesToValidate);
				// A signer with no entry in the results is modelled with null results, as if
				// unvalidated.
				result.Signers = signature.Signers.ConvertAll(s => toModel(s, validationResults.TryGetValue(s, out var vr) ? vr : null));
			}
			return result;
		}

		private SignerModel toModel(CadesSignerInfo signerInfo, ValidationResults vr) {
			var model = new SignerModel();
			modelConverter.FillModel(model, signerInfo, vr);
			if (vr != null) {
				// Only signers that have results get a trust anchor. An unset Date is passed as
				// null rather than the type's default value.
				model.StandardTrustAnchor = trustArbitratorProvider.DetectStandardTrustAnchor(signerInfo.SigningCertificate, model.Date == default ? null : model.Date);
			}
			return model;
		}

		/// <summary>
		/// The AcceptableExplicitPolicies list is only tested for having an entry; its contents are
		/// not read. The timestamp tier returned with the default policy is discarded because
		/// validation doesn't use it.
		/// </summary>
		private async Task<ICadesPolicyMapperBySignerInfo> getValidationPoliciesAsync(SignatureValidationOptions options) {
			ICadesPolicyMapper defaultPolicy;
			if (options.DefaultSignaturePolicy != null) {
				(defaultPolicy, _) = await getSignaturePolicyAsync(options.DefaultSignaturePolicy, options.TrustArbitrator, options.IgnoreRevocationStatusUnknown);
			} else {
				// With no default policy given, CAdES-BES under the caller's trust arbitrator is
				// used.
				defaultPolicy = new CadesPolicyWrapper(() => CadesPolicySpec.GetCadesBes(options.TrustArbitrator)) {
					IgnoreRevocationStatusUnknown = options.IgnoreRevocationStatusUnknown,
				};
			}
			// Declared PKI Brazil policies are taken from the library's catalog, with the
			// caller's trust arbitrator; any other signer falls back to the default policy.
			var explicitPolicies = (options.AcceptableExplicitPolicies?.Any() ?? false)
				? CadesPoliciesForValidation.GetPkiBrazil()
				: null;
			return explicitPolicies == null
				? new CadesPolicyCatalog(Enumerable.Empty<CadesPolicySpec>(), defaultPolicy)
				: new CadesPolicyWrapper(explicitPolicies) {
					OverrideTrustArbitrator = options.TrustArbitrator,
					IgnoreRevocationStatusUnknown = options.IgnoreRevocationStatusUnknown,
				};
		}

		/// <summary>
		/// Writes the content embedded in the CMS to outStream.
		/// </summary>
		public void ExtractEncapsulatedContent(Stream stream, Stream outStream) {
			CadesSignature.Open(stream).WriteEncapsulatedContent(outStream);
		}

		/// <summary>
		/// The digest algorithms used by the signers of a CMS, so a detached co-signature can send
		/// the data hashes it needs.
		/// </summary>
		public List<DigestAlgorithm> GetDigestAlgorithms(Stream stream) {
			// Distinct keeps one entry per algorithm: three signers using two algorithms give two
			// entries.
			return CadesSignature.Open(stream).Signers.Select(s => s.DigestAlgorithm).Distinct().ToList();
		}

		/// <summary>
		/// Only the blob id goes out with the state string, and the one-letter JSON name keeps that
		/// string short.
		/// </summary>
		class CadesSignatureState {
			[JsonProperty("tb")]
			public Guid ToSignBytesBlobId { get; set; }

			public string Serialize() => JsonConvert.SerializeObject(this);

			/// <summary>
			/// A string produced by Serialize, passed back unchanged, gives the same blob id.
			/// </summary>
			public static CadesSignatureState Deserialize(string s) => JsonConvert.DeserializeObject<CadesSignatureState>(s);
		}
	}
}
