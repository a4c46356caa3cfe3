/*
 * Runs a two-step remote signing flow for PAdES, XML and CAdES signatures, and opens existing
 * signatures for inspection. Each Start method turns its request into SignatureOptionsData and
 * hands it to baseStartSignatureAsync. That method stores a DocumentSignatureState row holding the
 * serialized StateData and returns a token for that row. If the request already carries a
 * certificate, the bytes to sign are computed right away; otherwise GenerateToSignBytesAsync does
 * this once a certificate is known. CompleteSignatureAsync later rebuilds the same parameters from
 * the stored state, finishes the signature into a stream and deletes the row.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.CadesSignature;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.SignatureInspection;
using Melsano.TelreTo.Api.XmlSignature;
using Melsano.TelreTo.Site.Business;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.RemoteSignature;
using Melsano.Pki;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using SignatureTypes = Melsano.TelreTo.Api.SignatureTypes;

namespace Melsano.TelreTo.Site.Services
{
	/// <summary>
	/// Holds no per-call state of its own; everything that links a start call to its completion
	/// lives in the persisted DocumentSignatureState and its JSON StateData.
	/// </summary>
	public class SignatureCompatibilityService
	{
		private BusinessService businessService;
		private EntitiesRepository entitiesRepository;
		private ModelConverter modelConverter;
		private BlobStorage blobStorage;
		private FileResolver fileResolver;
		private RequestContext requestContext;
		private SignatureInspectionService signatureInspectionService;
		private ICombProvider combProvider;
		private IOptions<AppGeneralConfig> appConfig;
		private RemoteTokenProvider remoteTokenProvider;
		private SecurityContextService securityContextService;
		private TrustArbitratorProvider trustArbitratorProvider;
		private SignatureServiceProvider signatureServiceProvider;
		private IDataProtectionProvider dataProtectionProvider;
		private CertificatesRepository certificatesRepository;
		private SignaturePolicyService signaturePolicyService;
		private TransactionService transactionService;
		private TransactionLimitingService transactionLimitingService;
		private PkiContext pkiContext;

		/// <summary>
		/// Stores the injected collaborators only; no work happens here.
		/// </summary>
		public SignatureCompatibilityService(
			BusinessService businessService,
			EntitiesRepository entitiesRepository,
			ModelConverter mc,
			BlobStorage blobStorage,
			FileResolver fileResolver,
			RequestContext requestContext,
			SignatureInspectionService signatureInspectionService,
			ICombProvider combProvider,
			IOptions<AppGeneralConfig> appConfig,
			RemoteTokenProvider remoteTokenProvider,
			SecurityContextService securityContextService,
			TrustArbitratorProvider trustArbitratorProvider,
			SignatureServiceProvider remoteSignatureServiceProvider,
			IDataProtectionProvider dataProtectionProvider,
			CertificatesRepository certificatesRepository,
			SignaturePolicyService signaturePolicyService,
			TransactionService transactionService,
			TransactionLimitingService transactionLimitingService,
			PkiContext pkiContext)
		{
			this.businessService = businessService;
			this.entitiesRepository = entitiesRepository;
			this.modelConverter = mc;
			this.blobStorage = blobStorage;
			this.fileResolver = fileResolver;
			this.requestContext = requestContext;
			this.signatureInspectionService = signatureInspectionService;
			this.combProvider = combProvider;
			this.appConfig = appConfig;
			this.remoteTokenProvider = remoteTokenProvider;
			this.securityContextService = securityContextService;
			this.trustArbitratorProvider = trustArbitratorProvider;
			this.signatureServiceProvider = remoteSignatureServiceProvider;
			this.dataProtectionProvider = dataProtectionProvider;
			this.certificatesRepository = certificatesRepository;
			this.signaturePolicyService = signaturePolicyService;
			this.transactionService = transactionService;
			this.transactionLimitingService = transactionLimitingService;
			this.pkiContext = pkiContext;
		}

		public async Task<PadesSignaturePostResponse> StartPdfSignatureAsync(FileReferenceModel file, PadesSignaturePostRequestBase request)
		{
			// Stays null when the request has no visual representation, so
			// generateSignatureOptionsAsync skips the blob lookup.
			string padesVisualRepImageThumbprint;
			if(request.VisualRepresentation != null)
			{
				// The returned thumbprint is later used as the blob key under
				// VisualRepresentationImages to reload the image content into the options.
				padesVisualRepImageThumbprint = await this.businessService.SplitPadesVisualRepresentationAsync(request.VisualRepresentation);
			}
			else
			{
				padesVisualRepImageThumbprint = null;
			}

			var optionsData = new SignatureOptionsData
			{
				Type = SignatureTypes.Pades,
				Pdf = new PdfSignatureOptions
				{
					VisualRepresentation = request.VisualRepresentation,
					MeasurementUnits = request.MeasurementUnits,
					PageOptimization = request.PageOptimization,
					Reason = request.Reason,
					CustomSignatureFieldName = request.CustomSignatureFieldName,
					Marks = request.PdfMarks,
					BypassMarksIfSigned = request.BypassMarksIfSigned,
					CertificationLevel = request.CertificationLevel
				},
				PdfVisualRepImageThumbprint = padesVisualRepImageThumbprint
			};

			return await this.baseStartSignatureAsync<PadesSignaturePostResponse>(file, request, optionsData);
		}

		public async Task<XmlSignaturePostResponse> StartXmlSignatureAsync(FileReferenceModel file, XmlSignatureStartRequest request)
		{
			var xmlOptions = new XmlSignatureOptions
			{
				SignatureElementLocation = request.SignatureElementLocation
			};
			// Only XmlElementSignaturePostRequest selects an element signature with a target id;
			// any other XmlSignatureStartRequest signs the whole document as XmlDSig.
			if(request is XmlElementSignaturePostRequest xmlElementRequest)
			{
				xmlOptions.Type = Melsano.TelreTo.Api.XmlSignatureTypes.ElementSignature;
				xmlOptions.ElementToSignId = xmlElementRequest.ElementToSignId;
			}
			else
			{
				xmlOptions.Type = Melsano.TelreTo.Api.XmlSignatureTypes.XmlDSig;
			}

			var optionsData = new SignatureOptionsData
			{
				Type = SignatureTypes.Xml,
				Xml = xmlOptions
			};

			return await this.baseStartSignatureAsync<XmlSignaturePostResponse>(file, request, optionsData);
		}

		public async Task<CadesSignaturePostResponse> StartCmsSignatureAsync(
			FileReferenceModel fileToSign,
			FileReferenceModel cmsToCoSign,
			CadesSignaturePostRequestBase request,
			List<DigestAlgorithmAndValueModel> dataHashes)
		{
			var signatureOptionsData = new SignatureOptionsData
			{
				Type = SignatureTypes.Cades,
				Cms = new CmsSignatureOptions
				{
					DataHashes = dataHashes
				}
			};
			// Co-signing path: the existing CMS becomes the subject. When fileToSign is also
			// given, it is normalized and carried as the CMS data file. request.EncapsulateContent
			// is not read on this path.
			if(cmsToCoSign != null)
			{
				if(fileToSign != null)
				{
					signatureOptionsData.Cms.DataFile = await this.fileResolver.NormalizeAsync(fileToSign);
				}
				signatureOptionsData.SubjectIsCmsToCoSign = true;
				return await this.baseStartSignatureAsync<CadesSignaturePostResponse>(cmsToCoSign, request, signatureOptionsData);
			}
			else
			{
				// Only an explicit false makes the signature detached; true or null keeps the
				// content encapsulated, so EncapsulateContent = null gives Detached = false.
				signatureOptionsData.Cms.Detached = (request.EncapsulateContent == false);
				signatureOptionsData.SubjectIsCmsToCoSign = false;
				return await this.baseStartSignatureAsync<CadesSignaturePostResponse>(fileToSign, request, signatureOptionsData);
			}
		}

		/// <summary>
		/// Checks the subscription and the transaction limit before anything is created. It then
		/// issues the token from the new state id, resolves the security context, builds the
		/// options and StateData, and saves the state row last. The row is saved after
		/// prepareSignatureAsync so that the to-sign hash and digest algorithm set on stateEntity
		/// are persisted in the same save. KeepUntil is set from RemoteSignatureTimeout.
		/// </summary>
		private async Task<TResponse> baseStartSignatureAsync<TResponse>(
			FileReferenceModel file,
			SignatureStartRequest request,
			SignatureOptionsData optionsData,
			bool? fileIsCmsToCoSign = null)
			where TResponse : SignatureStartResponse, new()
		{
			this.requestContext.EnsureNormalSubscriptionSpecified();
			var subscriptionId = this.requestContext.RequestSubscription.Value.NormalSubscriptionId;

			if(optionsData.Type == null)
			{
				// Checked before GetTransactionType because that call needs a non-null type value;
				// generateSignatureOptionsAsync repeats the same check.
				throw new Exception("Signature type is required");
			}
			var transactionType = TransactionService.GetTransactionType(optionsData.Type.Value);
			await this.transactionLimitingService.EnsureTransactionLimitNotReachedAsync(transactionType);

			var stateEntity = new DocumentSignatureState
			{
				Id = this.combProvider.Create(),
				KeepUntil = DateTime.Now + this.appConfig.Value.RemoteSignatureTimeout,
				SubscriptionId = subscriptionId
			};

			var response = new TResponse
			{
				Token = this.remoteTokenProvider.IssueRemoteStateId(stateEntity.Id),
			};

			if(file != null)
			{
				// The normalized reference is what goes into StateData, so later steps work on the
				// resolved file rather than the caller's original reference.
				file = await this.fileResolver.NormalizeAsync(file);
			}

			var securityContextInfo = await getSecurityContextInfoAsync(request.SecurityContextId);
			var ignoreRevocationStatusUnknown = resolveIgnoreRevocationStatusUnknown(
				request.IgnoreRevocationStatusUnknown,
				securityContextInfo.Context);
			var signatureOptions = await generateSignatureOptionsAsync(optionsData, ignoreRevocationStatusUnknown);
			var stateData = new StateData
			{
				File = file,
				SignaturePolicyId = request.SignaturePolicyId,
				SecurityContextId = request.SecurityContextId,
				SignatureOptions = signatureOptions,
				ProtectedCallbackArgument = Util.ProtectCallbackArgument(request.CallbackArgument, this.dataProtectionProvider),
				SubscriptionId = subscriptionId
			};

			if(request.Certificate != null)
			{
				// A certificate sent with the start request is treated as fixed: it is stored on
				// the state, marked predetermined, and the to-sign data is produced now and
				// returned in the response.
				var certObj = await this.pkiContext.DecodePKCertificateExternalAsync(request.Certificate, true);
				var cert = await this.certificatesRepository.GetOrCreateEntityAsync(certObj);
				stateEntity.Certificate = cert;
				stateEntity.CertificateIsPredetermined = true;
				// Must run before stateData is serialized below, because it writes ServiceState
				// into stateData.
				var toSignData = await this.prepareSignatureAsync(stateData, stateEntity, certObj);
				response.ToSignData = toSignData;
				response.ToSignHash = stateEntity.ToSignHash;
				response.Certificate = this.modelConverter.ToModel(certObj);
				response.DigestAlgorithmOid = stateEntity.DigestAlgorithm.Oid;
			}

			stateEntity.SerializedData = stateData.Serialize();
			this.entitiesRepository.AddEntity(stateEntity);
			await this.entitiesRepository.SaveChangesAsync();

			return response;
		}

		/// <summary>
		/// Used when the certificate becomes known after the start call. It reruns preparation on
		/// the deserialized state and writes the updated JSON back onto the entity. It does not
		/// save changes itself, so the caller must persist stateEntity.
		/// </summary>
		public async Task GenerateToSignBytesAsync(DocumentSignatureState stateEntity, PKCertificate certObj)
		{
			var stateData = StateData.Deserialize(stateEntity.SerializedData);
			await this.prepareSignatureAsync(stateData, stateEntity, certObj);
			stateEntity.SerializedData = stateData.Serialize();
		}

		/// <summary>
		/// Rebuilds the signature parameters from the stored StateData and the stored certificate,
		/// checks the transaction limit again, and lets the type-specific service finish the
		/// signature into outStream. It then records the transaction and deletes the state row, so
		/// a second completion on the same state cannot find it.
		/// </summary>
		public async Task<(PKCertificate SigningCertificate, string ProtectedCallbackArgument)> CompleteSignatureAsync(DocumentSignatureState documentSignature, byte[] signature, System.IO.Stream outStream)
		{
			// A null signature argument falls back to a signature stored earlier on the entity; if
			// neither exists, an API error is raised.
			if(signature == null)
			{
				if(documentSignature.Signature == null)
				{
					throw new ApiException(ErrorCodesV2.CompatibilitySignatureNotSet, "The client's signature was not set");
				}
				signature = documentSignature.Signature;
			}

			var stateData = StateData.Deserialize(documentSignature.SerializedData);

			// The certificate id is required because completion rebuilds the same parameters as
			// preparation, including the certificate.
			if(documentSignature.CertificateId == null)
			{
				throw new Exception("The client's signature was set, but not their certificate content");
			}
			var certificate = await this.pkiContext.GetRequiredPKCertificateAsync(documentSignature.CertificateId.Value, true);

			var parameters = await this.getSignatureParametersAsync(stateData, certificate);
			var transactionType = TransactionService.GetTransactionType(parameters.Options.Type);
			// The limit is checked again here, so a limit reached between start and completion
			// stops the signature before it is finished.
			await this.transactionLimitingService.EnsureTransactionLimitNotReachedAsync(transactionType);
			var service = this.signatureServiceProvider.GetService(parameters.Options.Type);
			await service.CompleteAsync(parameters, stateData.ServiceState, signature, outStream);
			this.transactionService.RegisterSignature(parameters.Options.Type, signature);

			// The state is deleted only after CompleteAsync returns, so an exception during
			// completion leaves the row in place.
			this.entitiesRepository.DeleteEntity(documentSignature);
			await this.entitiesRepository.SaveChangesAsync();

			// The callback argument was protected at start and is unprotected only on the way out,
			// so the stored JSON never holds it in clear.
			return (certificate, Util.UnprotectCallbackArgument(stateData.ProtectedCallbackArgument, this.dataProtectionProvider));
		}

		/// <summary>
		/// Resolves the same revocation-status rule used for signing and passes the request's file,
		/// with mimeType applied, to the inspection service together with the context's trust
		/// arbitrator.
		/// </summary>
		public async Task<InspectSignatureResponse> OpenSignatureAsync(OpenSignatureRequestModel request, string mimeType, bool extractEncapsulatedContent = false)
		{
			var securityContext = await this.getSecurityContextInfoAsync(request.SecurityContextId);
			var param = new InspectSignatureRequest
			{
				File = request.File?.ToFileReferenceModel(f => f.MimeType = mimeType),
				Validate = request.Validate,
				IgnoreRevocationStatusUnknown = resolveIgnoreRevocationStatusUnknown(request.IgnoreRevocationStatusUnknown, securityContext.Context),
				TrustUncertifiedSigningTime = request.TrustUncertifiedSigningTime,
				DataHashes = request.DataHashes,
				ExtractEncapsulatedContent = extractEncapsulatedContent
			};
			return await this.signatureInspectionService.InspectSignatureAsync(param, securityContext.TrustArbitrator, request.DefaultSignaturePolicyId, request.AcceptableExplicitPolicies, true);
		}

		/// <summary>
		/// Shared by the start path and GenerateToSignBytesAsync. It updates both stateData
		/// (service state) and stateEntity (hash and digest algorithm), and returns only the raw
		/// bytes to sign.
		/// </summary>
		private async Task<byte[]> prepareSignatureAsync(StateData stateData, RemoteSignatureState stateEntity, PKCertificate certificate)
		{
			var parameters = await getSignatureParametersAsync(stateData, certificate);
			var service = this.signatureServiceProvider.GetService(parameters.Options.Type);
			var result = await service.PrepareAsync(parameters, CancellationToken.None);

			// CompleteAsync later receives this value back from StateData, so it must be
			// serialized after this call.
			stateData.ServiceState = result.State;
			stateEntity.ToSignHash = result.ToSign.Hash;
			stateEntity.DigestAlgorithm = result.ToSign.SignatureAlgorithm.DigestAlgorithm;

			return result.ToSign.Data;
		}

		/// <summary>
		/// Called both during preparation and during completion; building the parameters from the
		/// same StateData both times keeps the two steps consistent.
		/// </summary>
		private async Task<SignatureParameters> getSignatureParametersAsync(StateData stateData, PKCertificate certificate)
		{
			// With no file stored, the subject is the data hashes, as used by CAdES requests that
			// send hashes instead of a document.
			var subject = stateData.File != null ? SignatureSubject.FromFile(stateData.File) : SignatureSubject.DataHashes;
			var policy = this.signaturePolicyService.Get(stateData.SignaturePolicyId);
			var securityContextInfo = await this.getSecurityContextInfoAsync(stateData.SecurityContextId);
			return new SignatureParameters
			{
				Subject = subject,
				Policy = policy,
				TrustArbitrator = securityContextInfo.TrustArbitrator,
				Options = stateData.SignatureOptions,
				Certificate = certificate
			};
		}

		/// <summary>
		/// Fills missing PDF, CMS and XML option blocks with defaults so later code can read them
		/// without null checks.
		/// </summary>
		private async Task<SignatureOptions> generateSignatureOptionsAsync(SignatureOptionsData optionsData, bool ignoreRevocationStatusUnknown)
		{
			var type = optionsData.Type ?? throw new Exception("Signature type is required");
			var signatureOptions = new SignatureOptions
			{
				Type = type,
				Pdf = optionsData.Pdf ?? new PdfSignatureOptions(),
				Cms = optionsData.Cms ?? new CmsSignatureOptions(),
				Xml = optionsData.Xml ?? new XmlSignatureOptions(),
				IgnoreRevocationStatusUnknown = ignoreRevocationStatusUnknown,
				SubjectIsCmsToCoSign = optionsData.SubjectIsCmsToCoSign
			};

			// The image content is reloaded from blob storage only for PAdES with a non-empty
			// thumbprint.
			if((signatureOptions.Type == SignatureTypes.Pades)
				&& !string.IsNullOrEmpty(optionsData.PdfVisualRepImageThumbprint))
			{
				// Assumes that a thumbprint implies a visual representation with an image
				// resource, since the thumbprint was produced from that same object.
				var resource = signatureOptions.Pdf.VisualRepresentation.Image.Resource;
				resource.Content = await this.blobStorage.GetAsync(
					BlobStorageFolders.VisualRepresentationImages,
					optionsData.PdfVisualRepImageThumbprint);
			}

			return signatureOptions;
		}

		/// <summary>
		/// A null id yields a pair of nulls; callers use null-conditional access on the context,
		/// and the trust arbitrator is then passed on as null.
		/// </summary>
		private async Task<SecurityContextInfo> getSecurityContextInfoAsync(Guid? securityContextId)
		{
			// No lookup is made for a missing id, so signing and inspection then run without a
			// security context.
			if(securityContextId == null)
			{
				return new SecurityContextInfo(null, null);
			}
			var securityContext = await this.securityContextService.GetAsync(securityContextId.Value);
			var arbitrator = await this.trustArbitratorProvider.CreateFromSecurityContextAsync(securityContext.Id);
			return new SecurityContextInfo(securityContext, arbitrator);
		}

		/// <summary>
		/// Either source can turn the option on, but neither can turn it off when the other is on.
		/// </summary>
		private static bool resolveIgnoreRevocationStatusUnknown(
			bool? requestValue,
			SecurityContext securityContext)
		{
			// Worked cases: request null with context true gives true; request false with context
			// false gives false; request null with no context gives false.
			return requestValue.GetValueOrDefault() ||
							 (securityContext?.IgnoreRevocationStatusUnknown ?? false);
		}

		#region State that must be serialized

		/// <summary>
		/// Persisted as JSON in DocumentSignatureState.SerializedData between the start and
		/// completion calls.
		/// </summary>
		private class StateData
		{
			/// <summary>
			/// Short JSON names keep the stored state small; renaming them would break reading
			/// state rows that were already saved.
			/// </summary>
			[JsonProperty("plc")]
			public Guid SignaturePolicyId { get; set; }

			[JsonProperty("ctx")]
			public Guid? SecurityContextId { get; set; }

			[JsonProperty("sub")]
			public Guid SubscriptionId { get; set; }

			[JsonProperty("fil")]
			public FileReferenceModel File { get; set; }

			[JsonProperty("ss")]
			public string ServiceState { get; set; }

			[JsonProperty("so")]
			public SignatureOptions SignatureOptions { get; set; }

			/// <summary>
			/// Holds the value produced by Util.ProtectCallbackArgument, never the caller's plain
			/// argument.
			/// </summary>
			[JsonProperty("p")]
			[MaxLength(2048)]
			public string ProtectedCallbackArgument { get; set; }

			/// <summary>
			/// Uses default Json.NET settings, so the JsonProperty names above decide the stored
			/// keys.
			/// </summary>
			public string Serialize()
			{
				return JsonConvert.SerializeObject(this);
			}

			/// <summary>
			/// Must read the same shape Serialize writes; properties missing from the JSON keep
			/// their default values.
			/// </summary>
			public static StateData Deserialize(string s)
			{
				return JsonConvert.DeserializeObject<StateData>(s);
			}
		}

		#endregion State that must be serialized
	}
}
