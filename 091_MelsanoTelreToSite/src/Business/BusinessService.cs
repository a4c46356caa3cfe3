/*
 * Implements the site's business operations on top of the engine's generic business service. These
 * cover subscriptions, document keys, document lookup and validation, metadata checks, remote and
 * cloud signing, archival signature extension, signature sessions, and webhook and file-validation
 * log queries. Signing runs in two steps: PrepareSignatureAsync computes the data to sign and
 * serializes a SignatureState string, which the caller returns with the signature value to
 * SubmitSignatureAsync, or in a session to RegisterSessionSignatureValuesAsync, which stages a
 * SignaturePendency later finished by CompleteSignatureAsync. Most writes are staged in
 * EntitiesRepository and persisted by an explicit SaveChangesAsync, and the request's
 * subscription, agent and user come from the shared RequestContext.
 */
using Grant.Id.Client;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Pki.Cades;
using Melsano.Pki.Exceptions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Api.DocumentKeys;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Api.Subscriptions;
using Melsano.TelreTo.Api.Users;
using Melsano.TelreTo.Api.Webhooks;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Documents;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.ParentIntegration;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FortFace;
using Melsano.TelreTo.Site.Services.RemoteSignature;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Certificate = Melsano.TelreTo.Site.Entities.Certificate;

namespace Melsano.TelreTo.Site.Business {

	/// <summary>
	/// Closes the engine's generic business service over this site's entities, API models and
	/// enums. EntitiesRepository, SubscriptionCache, ModelConverter, BlobStorage,
	/// RoleAuthorizationService, Logger and the RequestSubscription helpers used below are
	/// inherited from that base.
	/// </summary>
	public class BusinessService : EngineBusinessService<
			EntitiesRepository, 
			AppDbContext, 
			RoleAuthorizationService, 
			SubscriptionMapper,
			SubscriptionCache,
			MailFormatter,
			ModelConverter,
			ParentIntegrationHelper,
			/* DbEntities */ Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, 
			/* ApiModels */ SubscriptionData, SubscriptionModel, UserData, UserModel, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel,
			/* EnumTypes */ EventTypes, EntityTypes, ErrorCodesV2, Roles, RootRoles, Permissions,
			/* Classes */ BlobStorageFolders
			> {

		/// <summary>
		/// The new metadata is parsed and validated as initial (non-final) metadata before it is
		/// assigned, so an invalid model throws ApiException and leaves the application unchanged.
		/// The event is staged before the save so both are written by the same SaveChangesAsync
		/// call.
		/// </summary>
		public async Task UpdateAppDefaultDocumentMetadataAsync(Application app, Dictionary<string, List<string>> metadataModel) {
			app.DefaultDocumentMetadata = parseAndValidateInitialMetadata(metadataModel);
			AddEvent(EventTypes.ApplicationDefaultDocumentMetadataUpdate, app);
			await EntitiesRepository.SaveChangesAsync();
		}

		/// <summary>
		/// The site-specific dependencies below are assigned only in the constructor.
		/// </summary>
		private IOptions<AppGeneralConfig> _appConfig;
		private TrustArbitratorProvider _trustArbitratorProvider;
		private SecurityContextService _securityContextService;
		private SignatureServiceProvider _remoteSignatureServiceProvider;
		private CertificatesRepository _certificatesRepository;
		private DocumentKeyGeneratorProvider _documentKeyGeneratorProvider;
		private DocumentIdentificationService _documentIdentificationService;
		private IEventNotificationService _eventNotificationService;
		private IDataProtectionProvider _dataProtectionProvider;
		private ModelRepository _modelRepository;
		private ScopedModelConverter _scopedModelConverter;
		private WebhookService _webhookService;
		private IMetadataHandler _metadataHandler;
		private RequestContext _requestContext;
		private FileResolver _fileResolver;
		private FileReturner _fileReturner;
		private SignatureSubjectResolver _signatureSubjectResolver;
		private IPdfMarkingService _pdfMarkingService;
		private ITrustServicesManager _trustServicesManager;
		private IOptions<TrustServicesOptions> _trustServicesOptions;
		private IOptions<PdfConfig> _pdfConfig;
		private CertificateRequirementsHandler _certificateRequirementsHandler;
		private AttributeCertificateProvider _attributeCertificateProvider;
		private TransactionService _transactionService;
		private TransactionLimitingService _transactionLimitingService;
		private FaceTecRepository _faceTecRepository;
		private FortFaceRepository _fortFaceRepository;
		private BioSessionsRepository _bioSessionsRepository;
		private BioSubjectsRepository _bioSubjectsRepository;
		private BioIdentificationDocumentsRepository _bioIdentificationDocumentsRepository;
		private PkiContext _pkiContext;
		private Services.PdfService _pdfService;
		private SubscriptionSettingsService _subscriptionSettingsService;
		private BioEnrollmentBatchesRepository _bioEnrollmentBatchesRepository;
		private ISystemInfoProvider _systemInfoProvider;

		/// <summary>
		/// The engine's dependencies are forwarded to the base constructor, and the site-specific
		/// ones are kept in the fields above; httpContextAccessor goes only to the base.
		/// </summary>
		public BusinessService(EntitiesRepository entitiesRepository, ILogger<BusinessService> logger, Spa.Engine.Authentication.IApiKeyHasher apiKeyHasher, IOptions<Spa.Engine.Configuration.OidcConfig> oidcConfig, IOptions<Spa.Engine.Configuration.EmailConfig> emailConfigAccessor, SubscriptionCache subscriptionCache, MailFormatter mailFormatter, IMailSender mailSender, IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig, ParentIntegrationHelper parentIntegrationHelper, ModelConverter modelConverter, BlobStorage blobStorage, RoleAuthorizationService roleAuthorizationService, IChildMapperProvider<SubscriptionModel, SubscriptionAccessModel, UserModel, Roles, RootRoles> childRoleMapperProvider, IGrantIdUserService grantIdUserService, IStringLocalizerHelper stringLocalizerHelper,
			IOptions<AppGeneralConfig> appConfig, TrustArbitratorProvider trustArbitratorProvider, SecurityContextService securityContextService, SignatureServiceProvider remoteSignatureServiceProvider, CertificatesRepository certificatesRepository, DocumentKeyGeneratorProvider documentKeyGeneratorProvider, DocumentIdentificationService documentIdentificationService, IEventNotificationService eventNotificationService, IDataProtectionProvider dataProtectionProvider, ModelRepository modelRepository, ScopedModelConverter scopedModelConverter, WebhookService webhookService, IMetadataHandler metadataHandler, RequestContext requestContext, FileResolver fileResolver, FileReturner fileReturner, SignatureSubjectResolver signatureSubjectResolver, IPdfMarkingService pdfMarkingService, ITrustServicesManager trustServicesManager, IOptions<TrustServicesOptions> trustServicesOptions, IOptions<PdfConfig> pdfConfig, CertificateRequirementsHandler certificateRequirementsHandler, AttributeCertificateProvider attributeCertificateProvider, TransactionService transactionService, TransactionLimitingService transactionLimitingService, FaceTecRepository faceTecRepository, FortFaceRepository fortFaceRepository, BioSessionsRepository bioSessionsRepository, BioSubjectsRepository bioSubjectsRepository, BioIdentificationDocumentsRepository bioIdentificationDocumentsRepository, PkiContext pkiContext, IHttpContextAccessor httpContextAccessor, Services.PdfService pdfService, SubscriptionSettingsService subscriptionSettingsService, BioEnrollmentBatchesRepository bioEnrollmentBatchesRepository, ISystemInfoProvider systemInfoProvider)
			: base(entitiesRepository, logger, apiKeyHasher, oidcConfig, emailConfigAccessor, subscriptionCache, mailFormatter, mailSender, generalConfig, parentIntegrationHelper, modelConverter, blobStorage, roleAuthorizationService, childRoleMapperProvider, grantIdUserService, stringLocalizerHelper, httpContextAccessor) {
			_appConfig = appConfig;
			_trustArbitratorProvider = trustArbitratorProvider;
			_securityContextService = securityContextService;
			_remoteSignatureServiceProvider = remoteSignatureServiceProvider;
			_certificatesRepository = certificatesRepository;
			_documentKeyGeneratorProvider = documentKeyGeneratorProvider;
			_documentIdentificationService = documentIdentificationService;
			_eventNotificationService = eventNotificationService;
			_dataProtectionProvider = dataProtectionProvider;
			_modelRepository = modelRepository;
			_scopedModelConverter = scopedModelConverter;
			_webhookService = webhookService;
			_metadataHandler = metadataHandler;
			_requestContext = requestContext;
			_fileResolver = fileResolver;
			_fileReturner = fileReturner;
			_signatureSubjectResolver = signatureSubjectResolver;
			_pdfMarkingService = pdfMarkingService;
			_trustServicesManager = trustServicesManager;
			_trustServicesOptions = trustServicesOptions;
			_pdfConfig = pdfConfig;
			_certificateRequirementsHandler = certificateRequirementsHandler;
			_attributeCertificateProvider = attributeCertificateProvider;
			_transactionService = transactionService;
			_transactionLimitingService = transactionLimitingService;
			_faceTecRepository = faceTecRepository;
			_fortFaceRepository = fortFaceRepository;
			_bioSessionsRepository = bioSessionsRepository;
			_bioSubjectsRepository = bioSubjectsRepository;
			_bioIdentificationDocumentsRepository = bioIdentificationDocumentsRepository;
			_pkiContext = pkiContext;
			_pdfService = pdfService;
			_subscriptionSettingsService = subscriptionSettingsService;
			_bioEnrollmentBatchesRepository = bioEnrollmentBatchesRepository;
			_systemInfoProvider = systemInfoProvider;
		}

		/// <summary>
		/// A null DefaultDocumentMetadata becomes an empty collection through parseMetadata, and
		/// that collection still goes through the metadata handler's non-final validation, which
		/// can throw ApiException.
		/// </summary>
		protected override void FillSubscriptionFromData(Subscription sub, SubscriptionData data) {
			sub.Name = data.Name;
			sub.Alias = data.Alias;
			sub.DefaultDocumentMetadata = parseAndValidateInitialMetadata(data.DefaultDocumentMetadata);
		}

		/// <summary>
		/// Creation reuses the update path, so new and updated subscriptions get identical name,
		/// alias and metadata handling.
		/// </summary>
		protected override Subscription CreateInstanceFromSubscriptionData(SubscriptionData data) {
			var sub = new Subscription();
			FillSubscriptionFromData(sub, data);
			return sub;
		}

		/// <summary>
		/// GET api/subscriptions: every subscription of the installation to the holders of View on the root (the root
		/// Admin), else the subscriptions the caller holds View in (a subscription Admin, for its invites: its own).
		/// </summary>
		public override async Task<List<Subscription>> GetSubscriptionsAsync() {
			// The base list is narrowed by the caller's View permission. For example, a caller
			// holding View on only one of three subscriptions gets a one-element list.
			var all = await base.GetSubscriptionsAsync();
			var user = _requestContext.User;
			// A request context with no user, or a user with View on the root, returns the base
			// list unfiltered.
			if (user == null || RoleAuthorizationService.HasPermission(user, Permissions.View, SubscriptionSpecifier.Root)) return all;
			return all.Where(s => RoleAuthorizationService.HasPermission(user, Permissions.View, new SubscriptionSpecifier(s.Id))).ToList();
		}

		#region Signature Subject

		/// <summary>
		/// Rebuilds a live SignatureSubject from its serialized model, loading the referenced
		/// document or signature. GetDocumentAsync and GetSignatureAsync throw ApiException when
		/// the row is missing, and `.Value` throws when the model lacks the id that its type
		/// requires.
		/// </summary>
		public async Task<SignatureSubject> ResolveSignatureSubjectAsync(SignatureSubjectModel model) {
			SignatureSubject subject;
			switch (model.Type) {
				case SignatureSubjectTypes.File:
					subject = SignatureSubject.FromFile(model.File);
					break;
				case SignatureSubjectTypes.Document:
					var doc = await GetDocumentAsync(model.DocumentId.Value);
					subject = SignatureSubject.FromDocument(doc);
					break;
				case SignatureSubjectTypes.Signature:
					var sig = await GetSignatureAsync(model.SignatureId.Value);
					subject = SignatureSubject.FromSignature(sig);
					break;
				case SignatureSubjectTypes.DataHashes:
					subject = SignatureSubject.DataHashes;
					break;
				// A subject type with no branch here cannot be resolved and throws
				// NotImplementedException.
				default:
					throw new NotImplementedException();
			}
			// The prepared PDF blob id is carried over for every type, so a marked copy written
			// during PrepareSignatureAsync is found again at completion.
			subject.PreparedPdfBlobId = model.PreparedPdfBlobId;
			return subject;
		}

		#endregion

		#region E.Events

		/// <summary>
		/// Scopes the event to the signature session's id and subscription; like AddEntityEvent, it
		/// only stages the event for the next save.
		/// </summary>
		private void addEvent(EventTypes type, SignatureSession signatureSession, string details = null) {
			base.AddEvent(type, EntityTypes.SignatureSession, signatureSession.Id, signatureSession.SubscriptionSpecifier, details);
		}

		/// <summary>
		/// Records the current agent and the remote IP address and port with the event. The event
		/// is only staged and is written by the caller's next SaveChangesAsync.
		/// </summary>
		public void AddEntityEvent(EventTypes type, EntityTypes entityTypes, Guid entityId, SubscriptionSpecifier subscription, string details = null) {
			var agent = _requestContext.Agent;
			var ev = Spa.Engine.Entities.Event<Subscription, Agent, SubscriptionAccess, EventTypes, EntityTypes, Roles, RootRoles>.Create(agent, type, entityTypes, entityId, subscription, details, _requestContext.RemoteIpAddress, _requestContext.RemotePort);
			EntitiesRepository.AddEntity(ev);
		}

		#endregion

		#region Document keys

		/// <summary>
		/// Requires a normal (non-root) request subscription. The metadata is computed once and
		/// copied onto every key: for example, count 3 with two metadata items stages 3 keys and 6
		/// provisional metadata rows, all written by one SaveChangesAsync. A count of zero or less
		/// stages nothing and returns an empty list.
		/// </summary>
		public async Task<List<DocumentKeyModel>> AllocateDocumentKeysAsync(int count, Dictionary<string, List<string>> provisionalMetadataModel) {
			EnsureNormalSubscriptionSpecified();

			var sub = await SubscriptionCache.GetAsync(RequestSubscription.Value.NormalSubscriptionId);

			// The provisional model is syntax-checked, merged over the subscription and agent
			// defaults, and validated as final, so keys are never allocated with metadata that
			// would fail later.
			var metadata = await generateFinalMetadataAsync(parseMetadata(provisionalMetadataModel));

			var generator = _documentKeyGeneratorProvider.GetGenerator(sub);
			var keyModels = new List<DocumentKeyModel>();
			// Each generated key value is stored as its own DocumentKey, and its metadata rows
			// reference that key's Id.
			for (int i = 0; i < count; i++) {
				var keyValue = generator.Generate();
				var documentKey = DocumentKey.Create(sub.Id, keyValue);
				EntitiesRepository.AddEntity(documentKey);
				foreach (var item in metadata.GetAllItems()) {
					EntitiesRepository.AddEntity(DocumentKeyProvisionalMetadata.Create(documentKey.Id, item));
				}
				keyModels.Add(ModelConverter.ToModel(documentKey, sub));
			}
			await EntitiesRepository.SaveChangesAsync();

			return keyModels;
		}

		/// <summary>
		/// The checks run in order: format, then allocation, then use. The repository is searched
		/// with the value returned by the generator's TryParse, not with the raw input.
		/// </summary>
		public async Task<DocumentKeyValidationResults> ValidateDocumentKeyAsync(Subscription sub, string documentKey) {
			var generator = _documentKeyGeneratorProvider.GetGenerator(sub);
			if (!generator.TryParse(documentKey, out string value)) {
				return DocumentKeyValidationResults.InvalidKeyFormat;
			}
			var existingDocKey = await EntitiesRepository.FindDocumentKeyAsync(value);
			if (existingDocKey == null) {
				return DocumentKeyValidationResults.KeyNotAllocated;
			}
			// A key already bound to a document is rejected even though it was allocated.
			if (existingDocKey.HasDocument) {
				return DocumentKeyValidationResults.KeyAlreadyInUse;
			}
			return DocumentKeyValidationResults.Ok;
		}

		/// <summary>
		/// Unused keys are those whose DocumentId is null. Without a request subscription, keys of
		/// every subscription are listed.
		/// </summary>
		public async Task<List<DocumentKey>> ListUnusedDocumentKeysAsync(string metadataName, string metadataValue) {
			IQueryable<DocumentKey> query = EntitiesRepository.DocumentKeys
					.Include(k => k.Subscription)
					.Where(k => k.DocumentId == null);
			if (RequestSubscription.HasValue) {
				EnsureNormalSubscriptionSpecified();
				query = query.Where(k => k.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
			}
			// The metadata filter applies only when both name and value are non-empty; if only one
			// is given, no metadata filtering happens.
			if (!string.IsNullOrEmpty(metadataName) && !string.IsNullOrEmpty(metadataValue)) {
				query = query.Where(k => k.ProvisionalMetadata.Where(p => p.Value == metadataValue && p.Name == metadataName).Any());
			}
			var unusedDocumentKeys = await query.ToListAsync();

			return unusedDocumentKeys;
		}

		#endregion

		#region Documents
		/// <summary>
		/// Throws ApiException DocumentNotFound instead of returning null, so callers may use the
		/// result directly.
		/// </summary>
		public async Task<Document> GetDocumentAsync(Guid id) {
			var doc = await EntitiesRepository.GetDocumentAsync(id);
			if (doc == null) {
				throw new ApiException(ErrorCodesV2.DocumentNotFound, $"Document not found: {id}");
			}
			return doc;
		}

		/// <summary>
		/// The state string is the one produced by PrepareSignatureAsync, and only its DocumentId
		/// is used here.
		/// </summary>
		public Task<Document> GetDocumentAsync(string state) {
			return GetDocumentAsync(SignatureState.Deserialize(state).DocumentId);
		}

		/// <summary>
		/// Finds a document by key or by uploaded file digest; a key takes precedence when both are
		/// given, and a request with neither throws ArgumentException. A miss returns Found = false
		/// before the limit check, so no transaction is registered for it.
		/// </summary>
		public async Task<ValidateDocumentResponse> ValidateDocumentAsync(ValidateDocumentRequest request) {
			Document doc;
			if (!string.IsNullOrEmpty(request.Key)) {
				// Separators and case are dropped: for example, "ab-12 cd" becomes "AB12CD", while
				// "--" becomes empty and is rejected below.
				var normalizedInput = normalizeDocumentKey(request.Key);
				if (string.IsNullOrEmpty(normalizedInput)) {
					throw new ApiException(ErrorCodesV2.InvalidDocumentKey, "The document key must contain at least one alphanumeric character");
				}
				doc = await EntitiesRepository.FindDocumentByKeyAsync(normalizedInput);
				if (doc == null) {
					return new ValidateDocumentResponse {
						Found = false
					};
				}
			} else if (request.File != null) {
				string digest;
				// The digest is computed over the uploaded blob with the same helper used for
				// stored documents, so an unaltered file maps to its stored document.
				using (var fileStream = await BlobStorage.OpenReadAsync(BlobStorageFolders.Uploads, request.File.Id)) {
					digest = await Util.ComputeDocumentDigestAsync(fileStream);
				}
				doc = await EntitiesRepository.FindDocumentByDigestAsync(digest);
				if (doc == null) {
					return new ValidateDocumentResponse {
						Found = false
					};
				}
			} else {
				throw new ArgumentException();
			}
			// The request subscription is switched to the document's subscription before the limit
			// check and transaction registration, so those steps run in the document's
			// subscription context rather than the caller's.
			_requestContext.OverrideRequestSubscription(doc.SubscriptionSpecifier);
			await _transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.DocumentValidation);
			var signers = await _modelRepository.GetDocumentSignersAsync(doc);
			var docModel = await _scopedModelConverter.ToModelAsync(doc);
			// The lookup is registered under the formatted key and persisted by the save that
			// follows.
			_transactionService.RegisterDocumentLookup(docModel.FormattedKey);
			await EntitiesRepository.SaveChangesAsync();
			return new ValidateDocumentResponse
			{
				Found = true,
				Document = docModel,
				Signers = signers
			};
		}

		/// <summary>
		/// The query is scoped to the request subscription when there is one. In that case sub is
		/// also loaded for the summaries; otherwise every subscription's documents are listed and
		/// ToSummary receives a null sub.
		/// </summary>
		public async Task<Spa.Api.PaginatedSearchResponse<DocumentSummary>> ListPaginatedDocumentsAsync(ClientAppApi.Documents.DocumentSearchParams searchParams) {
			IQueryable<Document> query = EntitiesRepository.Documents.Include(doc => doc.Key).TagWithFuncName();
			Subscription sub = null;
			if (RequestSubscription.HasValue) {
				query = query.Where(doc => doc.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
				sub = await SubscriptionCache.GetAsync(RequestSubscription.Value.NormalSubscriptionId);
			}
			// The key filter is a plain substring match on the stored key value; the input is not
			// normalized here.
			if (!string.IsNullOrWhiteSpace(searchParams.Key)) {
				query = query.Where(doc => doc.Key.Value.Contains(searchParams.Key));
			}
			return await query.ToDtoPaginatedSearchResponseByDateAsync(
					doc => doc.DateCreatedUtc,
					doc => ModelConverter.ToSummary(doc, sub), doc => doc.DateCreated, searchParams);
		}

		/// <summary>
		/// Keeps only ASCII letters and digits and upper-cases them: for example, "x9-y8" becomes
		/// "X9Y8".
		/// </summary>
		private string normalizeDocumentKey(string s) {
			return Regex.Replace(s, "[^A-Za-z0-9]", "").ToUpper();
		}
		#endregion

		#region Entities

		/// <summary>
		/// Builds "subscription name | identifier". When the subscription is not already cached,
		/// TryGet fails and the subscription id is shown in place of the name.
		/// </summary>
		private string getBioSubjectName(BioSubject bioSubject) {
			const string separator = " | ";
			return string.Join(separator,
				SubscriptionCache.TryGet(bioSubject.SubscriptionId, out var sub) ? sub.Name : bioSubject.SubscriptionId,
				bioSubject.Identifier);
		}

		/// <summary>
		/// Routes the site's own entity types to their repositories and falls back to the base for
		/// engine types.
		/// </summary>
		public override async Task<object> GetEntityAsync(EntityTypes type, Guid id) => type switch {
			EntityTypes.SignatureSession => await EntitiesRepository.GetSignatureSessionAsync(id),
			EntityTypes.Document => await EntitiesRepository.GetDocumentAsync(id),
			EntityTypes.SecurityContext => await EntitiesRepository.GetSecurityContextAsync(id, true),
			EntityTypes.SubCA => await EntitiesRepository.GetSubCAAsync(id),
			EntityTypes.FaceTecAttempt => await _faceTecRepository.GetAttemptByIdAsync(id),
			EntityTypes.FortFaceSession => await _fortFaceRepository.GetSessionByIdAsync(id),
			EntityTypes.BioSession => await _bioSessionsRepository.GetByIdAsync(id),
			EntityTypes.BioSubject => await _bioSubjectsRepository.GetByIdAsync(id),
			EntityTypes.BioIdentificationDocument => await _bioIdentificationDocumentsRepository.GetByIdAsync(id),
			EntityTypes.BioEnrollmentBatch => await _bioEnrollmentBatchesRepository.GetByIdAsync(id),
			_ => await base.GetEntityAsync(type, id),
		};

		/// <summary>
		/// Display names per entity type: a document's key value, a SubCA's subject DN, an id for
		/// most others. Each cast assumes the entity matches the given type, so a mismatch throws
		/// InvalidCastException.
		/// </summary>
		public override string GetName(EntityTypes type, object entity) => type switch {
			EntityTypes.SignatureSession => ((SignatureSession)entity).Id.ToString(),
			EntityTypes.Document => ((Document)entity).Key.Value,
			EntityTypes.SecurityContext => ((SecurityContext)entity).Name,
			EntityTypes.SubCA => ((SubCA)entity).Certificate.SubjectDN.ToString(),
			EntityTypes.FaceTecAttempt => ((FaceTecAttempt)entity).Id.ToString(),
			EntityTypes.FortFaceSession => ((FortFaceSession)entity).Id.ToString(),
			EntityTypes.BioSession => ((BioSession)entity).Id.ToString(),
			EntityTypes.BioSubject => getBioSubjectName((BioSubject)entity),
			EntityTypes.BioIdentificationDocument => ((BioIdentificationDocument)entity).Id.ToString(),
			EntityTypes.BioEnrollmentBatch => ((BioEnrollmentBatch)entity).Id.ToString(),
			_ => base.GetName(type, entity),
		};

		#endregion

		#region Metadata
		/// <summary>
		/// Validates with isFinal false, so incomplete metadata that final validation might reject
		/// is still accepted here.
		/// </summary>
		private NameValueCollection parseAndValidateInitialMetadata(Dictionary<string, List<string>> model) {
			return validateMetadata(parseMetadata(model), false);
		}

		/// <summary>
		/// A null model yields an empty collection without error, while a syntax failure throws
		/// ApiException MetadataValidation with the specific reason.
		/// </summary>
		private NameValueCollection parseMetadata(Dictionary<string, List<string>> model) {
			var metadata = new NameValueCollection();
			if (model != null) {
				if (!validateMetadataSyntax(model, out string failReason)) {
					throw new ApiException(ErrorCodesV2.MetadataValidation, failReason);
				}
				metadata.FillFrom(model);
			}
			return metadata;
		}

		/// <summary>
		/// Delegates the content rules to the metadata handler. isFinal separates defaults and
		/// provisional metadata (false) from the metadata actually stored on a document (true).
		/// </summary>
		private NameValueCollection validateMetadata(NameValueCollection metadata, bool isFinal) {
			if (!_metadataHandler.Validate(metadata, isFinal, out string failReason)) {
				throw new ApiException(ErrorCodesV2.MetadataValidation, failReason);
			}
			return metadata;
		}

		/// <summary>
		/// Syntax rules, checked after trimming names. A name must be non-empty, use only letters,
		/// digits, underscores, hyphens or spaces, be at most 50 characters long, and be unique
		/// ignoring case. Every entry needs at least one value, and each value must be non-null,
		/// non-empty and at most 500 characters after trimming. The first failing rule sets
		/// failReason and stops.
		/// </summary>
		private bool validateMetadataSyntax(Dictionary<string, List<string>> metadata, out string failReason) {
			// allNames is a lazy query, so it is re-enumerated for each name in the duplicate
			// check below.
			var allNames = metadata.Keys.Select((key) => key.Trim());
			foreach (var name in allNames) {
				if (string.IsNullOrEmpty(name)) {
					failReason = $"All metadata entries must have a name";
					return false;
				}
				if (!Regex.IsMatch(name, @"^[A-Za-z0-9_ -]+$")) {
					failReason = $"Bad metadata name: '{name}' (characters allowed: letters, digits, underscores, hyphens and spaces)";
					return false;
				}
				if (name.Length > 50) {
					failReason = $"Metadata name too long: '{name}' (max length allowed: {50})";
					return false;
				}
				// Catches names that differ only by case: for example, "Dept" and "dept" fail on
				// the first of them reached.
				if (allNames.Any(n => n != name && string.Equals(n, name, StringComparison.OrdinalIgnoreCase))) {
					failReason = $"Metadata '{name}' is specified more than once (metadata names are case insensitive)";
					return false;
				}
			}
			// Values are checked in a second pass, so a bad name is always reported before a bad
			// value.
			foreach (var pair in metadata) {
				var name = pair.Key.Trim();
				if (pair.Value == null || !pair.Value.Any()) {
					failReason = $"Metadata '{name}' has no values";
					return false;
				}
				foreach (var value in pair.Value) {
					if (string.IsNullOrEmpty(value)) {
						failReason = $"Metadata '{name}' has an empty value (null or empty values are not allowed)";
						return false;
					}
					// Only the length is measured after trimming: a value of 510 characters with
					// 20 surrounding spaces has a trimmed length of 490 and passes.
					if (value.Trim().Length > 500) {
						failReason = $"Metadata '{name}' has a value that is too long (value length: {value.Trim().Length}, max length allowed: {500})";
						return false;
					}
				}
			}
			failReason = null;
			return true;
		}

		/// <summary>
		/// Loads the metadata rows stored for the document as one collection.
		/// </summary>
		public async Task<NameValueCollection> GetDocumentMetadataAsync(Document document) {
			var metadataEntities = await EntitiesRepository.GetDocumentMetadataAsync(document.Id);
			return metadataEntities.ToNameValueCollection();
		}

		/// <summary>
		/// Loads the provisional metadata stored with an allocated key when that key was created.
		/// </summary>
		public async Task<NameValueCollection> GetDocumentKeyProvisionalMetadataAsync(Guid documentKeyId) {
			var metadataEntities = await EntitiesRepository.GetDocumentKeyProvisionalMetadataAsync(documentKeyId);
			return metadataEntities.ToNameValueCollection();
		}

		/// <summary>
		/// When the identity refers to an allocated document key, that key's provisional metadata
		/// is used as-is and additionalMetadata is ignored. Otherwise, final metadata is generated
		/// from the defaults plus additionalMetadata.
		/// </summary>
		private async Task<NameValueCollection> getOrGenerateFinalMetadataAsync(DocumentIdentity identity, NameValueCollection additionalMetadata) {
			return identity.DocumentKeyExists
					? await GetDocumentKeyProvisionalMetadataAsync(identity.DocumentKeyId.Value)
					: await generateFinalMetadataAsync(additionalMetadata);
		}
		/// <summary>
		/// Merges in order: subscription defaults (skipped for the root subscription or when there
		/// is no request subscription), then agent defaults, then the additional metadata. How
		/// later values combine with earlier ones is decided by the handler's Merge. The result
		/// must pass final validation or ApiException is thrown.
		/// </summary>
		private async Task<NameValueCollection> generateFinalMetadataAsync(NameValueCollection additionalMetadata) {
			var metadata = new NameValueCollection();
			if (_requestContext.RequestSubscription != null
				&& !_requestContext.RequestSubscription.Value.IsRoot) {
				var sub = await SubscriptionCache.GetAsync(_requestContext.RequestSubscription.Value.NormalSubscriptionId);
				_metadataHandler.Merge(metadata, sub.DefaultDocumentMetadata);
			}
			if (_requestContext.Agent != null) {
				_metadataHandler.Merge(metadata, _requestContext.Agent.DefaultDocumentMetadata);
			}
			if (additionalMetadata != null) {
				_metadataHandler.Merge(metadata, additionalMetadata);
			}
			return validateMetadata(metadata, true);
		}

		#endregion

		#region Signature
		/// <summary>
		/// Throws ApiException SignatureNotFound instead of returning null.
		/// </summary>
		public async Task<Signature> GetSignatureAsync(Guid signatureId) {
			var signature = await EntitiesRepository.GetSignatureAsync(signatureId);
			if (signature == null) {
				throw new ApiException(ErrorCodesV2.SignatureNotFound, $"Signature not found: {signatureId}");
			}
			return signature;
		}

		/// <summary>
		/// Prepares the data to be signed and returns the data to sign, a JSON state object that
		/// contains all the information needed to later complete this signature, and the signing certificate
		/// </summary>
		public async Task<(RemoteSignatureParametersAndState remoteSignatureParametersAndState, PKCertificate signingCertificate)> PrepareSignatureAsync(
				SignatureSubject subject, CertificateReferenceModel certificate, Guid? securityContextId, string givenDocumentKey,
				SignatureOptionsData signatureOptionsData,
				bool validateCertificate = false,
				NameValueCollection additionalMetadata = null,
				CancellationToken cancellationToken = default) {

			// Requires a normal request subscription; the subscription loaded below depends on it.
			_requestContext.EnsureNormalSubscriptionSpecified();
			// An explicit signature type wins; otherwise the type recommended for the subject
			// file's MIME type is used.
			var sigType = signatureOptionsData.Type ?? _remoteSignatureServiceProvider.GetRecommendedSignatureTypeForDocument(subject.File.MimeType);

			// The limit is checked before any blob or certificate work, so a request over the
			// limit stops with nothing written.
			await _transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionService.GetTransactionType(sigType));

			//Pdf+A Verification
			var shouldConvertToPdfA = Constants.ContentTypes.IsPdf(subject.DocumentMimeType) && (signatureOptionsData.Pdf?.ConvertToPdfA ?? false);
			// PDF/A conversion applies only to PDFs with ConvertToPdfA set, and its availability
			// is checked before marking or preparation starts.
			if (shouldConvertToPdfA)
				await _pdfService.EnsureCanPerformPdfAOperationsAsync();

			var sub = await SubscriptionCache.GetAsync(_requestContext.RequestSubscription.Value.NormalSubscriptionId);
			var securityContext = await _securityContextService.GetForRequestAsync(securityContextId);
			var trustArbitrator = await this._trustArbitratorProvider.CreateFromSecurityContextAsync(securityContext);

			// A stored certificate is loaded by id; otherwise the submitted bytes are decoded and
			// stored. Trust validation happens only when validateCertificate is true, because a
			// null arbitrator makes SubmitCertificateForSignatureAsync skip validation.
			var cert = certificate.Id != null ? await _certificatesRepository.GetRequiredCertificateAsync(certificate.Id.Value) : (await SubmitCertificateForSignatureAsync(certificate.Content, securityContext.IgnoreRevocationStatusUnknown, validateCertificate ? trustArbitrator : null)).certificateEntity;

			// create identity
			DocumentIdentity identity;
			// A File subject gets a new document identity, optionally bound to the given key.
			// Document and Signature subjects reuse the existing document's id and key. Other
			// subject types, such as DataHashes, throw NotSupportedException.
			if (subject.Type == SignatureSubjectTypes.File) {
				// create identity for new document
				identity = await _documentIdentificationService.CreateIdentityAsync(sub, givenDocumentKey);
			} else if (subject.Type == SignatureSubjectTypes.Document
				|| subject.Type == SignatureSubjectTypes.Signature) {
				identity = new DocumentIdentity(sub.Id, subject.DocumentOrSignatureDocument.Id, subject.DocumentOrSignatureDocument.Key.Value, subject.DocumentOrSignatureDocument.Key.Id);
			} else {
				throw new NotSupportedException();
			}

			var cert2nd = await _pkiContext.GetRequiredPKCertificateAsync(cert.Id, true);

			// Missing PDF, CMS or XML option sections default to empty objects, so later code can
			// use options.Pdf and options.Cms without null checks.
			var options = new SignatureOptions(sigType) {
				Pdf = signatureOptionsData.Pdf ?? new PdfSignatureOptions(),
				Cms = signatureOptionsData.Cms ?? new CmsSignatureOptions(),
				Xml = signatureOptionsData.Xml ?? new XmlSignatureOptions(),
				IgnoreRevocationStatusUnknown = securityContext.IgnoreRevocationStatusUnknown
			};

			// For PAdES, the visual representation image is stored apart and referenced by
			// thumbprint (see SplitPadesVisualRepresentationAsync); its bytes are reloaded here.
			// This assumes the options carry an image resource to fill.
			if (options.Type == SignatureTypes.Pades && !string.IsNullOrEmpty(signatureOptionsData.PdfVisualRepImageThumbprint)) {
				var imgRef = options.Pdf.VisualRepresentation.Image.Resource;
				imgRef.Content = await BlobStorage.GetAsync(BlobStorageFolders.VisualRepresentationImages, signatureOptionsData.PdfVisualRepImageThumbprint);
			}
			var service = _remoteSignatureServiceProvider.GetService(options.Type);
			NameValueCollection metadata;
			// An existing document keeps its stored metadata. A new one uses the key's provisional
			// metadata or freshly generated final metadata.
			if (subject.IsDocumentOrSignature) {
				metadata = await GetDocumentMetadataAsync(subject.DocumentOrSignatureDocument);
			} else {
				metadata = await getOrGenerateFinalMetadataAsync(identity, additionalMetadata);
			}
			// The attribute certificate is derived from the signing certificate and the metadata
			// chosen above, so both must be settled first.
			AttributeCertificate attributeCertificate = await this._attributeCertificateProvider.GetAttributeCertificateAsync(cert2nd, metadata);

			var sig = new SignatureParameters {
				Subject = subject,
				Certificate = cert2nd,
				TrustArbitrator = trustArbitrator,
				AccessLink = getAccessLink(identity.DocumentKey, _documentKeyGeneratorProvider.GetGenerator(sub)),
				Options = options,
				AttributeCertificate = attributeCertificate
			};

			// The subscription's marking policy takes precedence over the configured default.
			var validationMarkingPolicy = sub.PdfMarkingPolicy ?? _pdfConfig.Value.MarkingPolicy;

			//PDF-A Conversion
			PdfAConversionMetadata pdfAMetadata = null;

			// Validation marks are added only to PDFs that are not an already-signed document and
			// only when the policy is not Never.
			if (Constants.ContentTypes.IsPdf(subject.DocumentMimeType) &&
				!(subject.IsDocumentOrSignature && subject.DocumentOrSignatureDocument.IsSigned) &&
				validationMarkingPolicy != PdfMarkingPolicies.Never) {
				try {
					cancellationToken.ThrowIfCancellationRequested();
					// The marked copy goes to MarkedFiles under this fresh id;
					// completeSignatureAsync later copies it under the document id.
					subject.PreparedPdfBlobId = Guid.NewGuid();
					using (var inputFileStream = await _signatureSubjectResolver.OpenReadOriginalFileAsync(sig.Subject))
					using (var markedFileStream = await BlobStorage.OpenWriteAsync(BlobStorageFolders.MarkedFiles, subject.PreparedPdfBlobId.Value)) {
						await _pdfMarkingService.AddValidationMarksAsync(inputFileStream, await _subscriptionSettingsService.GetPdfMarkingOptionsAsync(sub), sig.AccessLink, markedFileStream, cancellationToken);
					}
				} catch (SignedPdfToMarkException) when (validationMarkingPolicy != PdfMarkingPolicies.Always) {
					subject.PreparedPdfBlobId = null;
				}
			}

			//Apply PdfA Conversion after marking files (when PdfA is a signature option)
			if (shouldConvertToPdfA)
				pdfAMetadata = await _pdfService.PrepareBlobsAndConvertToPdfAAsync(subject, cancellationToken, true);

			cancellationToken.ThrowIfCancellationRequested();

			// The service returns the bytes to sign and an opaque service state that CompleteAsync
			// needs later.
			var state = await service.PrepareAsync(sig, cancellationToken);
			// Because options is the object stored in the state below, the serialized state
			// carries Pdf as null, and so does anything rebuilt from it.
			options.Pdf = null; // save some heap spaces

			// The state carries all that completion needs without server-side storage: identity,
			// context, certificate, subject, options, service state and the hash to sign.
			var signatureState = new SignatureState {
				DocumentIdentity = identity,
				SecurityContextId = securityContext.Id,
				CertificateId = cert.Id,
				Subject = subject.ToModel(),
				SignatureId = subject.Type == SignatureSubjectTypes.Signature ? subject.Signature.Id : Util.NewId(),
				SignatureOptions = options,
				ServiceState = state.State,
				ToSignHash = ModelConverter.ToLegacyModel(state.ToSign),
				PdfAConversionMetadata = pdfAMetadata
			};

			// The caller must return the serialized state unchanged, together with the signature
			// value, to a submit or session method.
			return (remoteSignatureParametersAndState: new RemoteSignatureParametersAndState(state.ToSign, signatureState.Serialize()), signingCertificate: cert2nd);
		}

		/// <summary>
		/// Non-PDF documents are returned as their original file. PDF previews are cached in
		/// DocumentPreviews under the document id and generated only on the first request.
		/// </summary>
		public async Task<(Stream stream, string mimeType)> GetPreviewStreamAsync(string state, CancellationToken cancellationToken = default) {
			var stateObj = SignatureState.Deserialize(state);
			var signatureSubject = await this.ResolveSignatureSubjectAsync(stateObj.Subject);

			if (!Constants.ContentTypes.IsPdf(signatureSubject.DocumentMimeType)) {
				var origStream = await this._signatureSubjectResolver.OpenReadOriginalFileAsync(signatureSubject);
				return (origStream, signatureSubject.DocumentMimeType);
			}

			var previewStream = await BlobStorage.OpenReadIfExistsAsync(BlobStorageFolders.DocumentPreviews, stateObj.DocumentId);
			if (previewStream != null)
				return (previewStream, "application/pdf");

			cancellationToken.ThrowIfCancellationRequested();

			// The write stream is disposed before the preview is reopened, so the reader sees the
			// complete overlay output.
			using (var origFileStream = await this._signatureSubjectResolver.OpenReadOriginalFileAsync(signatureSubject))
			using (var pdfStream = await BlobStorage.OpenWriteAsync(BlobStorageFolders.DocumentPreviews, stateObj.DocumentId))
				await this._pdfMarkingService.AddPreviewOverlayAsync(origFileStream, pdfStream, cancellationToken);
			var pdfStreamRead = await BlobStorage.OpenReadAsync(BlobStorageFolders.DocumentPreviews, stateObj.DocumentId);

			return (pdfStreamRead, "application/pdf");
		}

		/// <summary>
		/// Checks the signature value against the prepared state and completes the signature
		/// </summary>
		public async Task<Signature> SubmitSignatureAsync(string state, byte[] signatureValue) {

			// The state's DocumentId, key and ids come from PrepareSignatureAsync and are trusted
			// as given here.
			var stateObj = SignatureState.Deserialize(state);
			
			var signatureSubject = await ResolveSignatureSubjectAsync(stateObj.Subject);

			// The signature value is verified before any entity is created, so a bad value throws
			// with nothing staged.
			await checkSignatureValueAsync(stateObj, signatureValue);

			// The signature is staged as Processing and then finished synchronously, unlike the
			// session path, which defers completion through a pendency.
			var signature = await createProcessingSignatureAsync(stateObj, signatureSubject);
			await completeSignatureAsync(signature, stateObj, signatureValue);
			return signature;
		}

		/// <summary>
		/// Requires a normal request subscription. Both the extension limit and the inspection
		/// limit are checked up front, although only one of the two transactions is registered,
		/// depending on whether the signature was extended.
		/// </summary>
		public async Task<ExtendArchivalSignatureResponse> ExtendArchivalSignatureAsync(ExtendArchivalSignatureRequest request) {
			_requestContext.EnsureNormalSubscriptionSpecified();

			var sub = await SubscriptionCache.GetAsync(_requestContext.RequestSubscription.Value.NormalSubscriptionId);

			var subject = SignatureSubject.FromFile(await _fileResolver.NormalizeAsync(request.File));

			var type = _remoteSignatureServiceProvider.GetRecommendedSignatureTypeForDocument(subject.File.MimeType);
			var transactionType = TransactionService.GetArchivalSignatureExtensionTransactionType(type);

			await _transactionLimitingService.EnsureTransactionLimitNotReachedAsync(transactionType);
			await _transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.OperationInspection);

			var service = _remoteSignatureServiceProvider.GetService(type);

			var trustArbitrator = await _securityContextService.GetTrustArbitratorForRequestAsync(request.SecurityContextId);

			// Resolve effective min days: instance default < tenant override < per-call override
			var effectiveMinDays = request.MinActiveTimestampValidityDays
				?? sub.MinDaysToExtendArchivalSignature
				?? _appConfig.Value.DefaultMinDaysToExtendArchivalSignature;

			// The digest of the input file is taken before extension; it is used only to register
			// an inspection when no extension happens.
			string fileDigest;
			using (var fileStream = await _fileResolver.OpenReadAsync(subject.File)) {
				fileDigest = await Util.ComputeDocumentDigestAsync(fileStream);
			}

			var extensionResult = await service.ExtendArchivalAsync(subject, trustArbitrator, effectiveMinDays);

			FileReferenceModel fileReturn = null;
			// An extended file is always returned as a blob reference. When the timestamp is still
			// valid long enough, only an inspection is registered.
			if (extensionResult.Extended) {
				fileReturn = await _fileReturner.GetFileReferenceAsync(extensionResult.ExtendedContent, subject.DocumentMimeType, forceBlobResult: true);
				_transactionService.RegisterArchivalSignatureExtension(type);
			} else {
				_transactionService.RegisterSignatureInspection(fileDigest);
			}
			await EntitiesRepository.SaveChangesAsync();

			// Build response with timestamp info
			var effectiveTimestamp = extensionResult.Extended
				? extensionResult.NewTimestamp // Use the new timestamp generated by the extension
				: extensionResult.CurrentTimestamp; // the current if the extension was not necessary when for example validity is larger than the requested

			var signingCert = effectiveTimestamp.Signers.First().SigningCertificate;
			// The cast truncates toward zero: 10.9 remaining days become 10, and an expired
			// certificate gives a negative count.
			var daysUntilExpiration = (int)(signingCert.ValidityEnd - DateTimeOffset.Now).TotalDays;
			var minValidityDuration = TimeSpan.FromDays(effectiveMinDays);
			// The recommended date is the certificate's end minus the minimum validity: for
			// example, an end 100 days away with 30 minimum days gives a date 70 days away.
			var recommendedDate = signingCert.ValidityEnd.Subtract(minValidityDuration);

			return new ExtendArchivalSignatureResponse {
				Extended = extensionResult.Extended,
				File = fileReturn,
				ActiveTimestampBefore = buildTimestampInfo(extensionResult.CurrentTimestamp, request.ReturnTimestampModels),
				ActiveTimestampAfter = buildTimestampInfo(extensionResult.NewTimestamp, request.ReturnTimestampModels),
				DaysUntilExpiration = daysUntilExpiration,
				RecommendedExtensionDate = recommendedDate
			};
		}

		/// <summary>
		/// A null timestamp yields null, as with ActiveTimestampAfter when nothing was extended.
		/// The expiry comes from the first signer's certificate, and the full model is included
		/// only on request.
		/// </summary>
		private ArchiveTimestampInfo buildTimestampInfo(CadesTimestamp timestamp, bool returnTimestamps) {
			if (timestamp == null)
				return null;

			var signingCert = timestamp.Signers.First().SigningCertificate;
			return new ArchiveTimestampInfo {
				TimestampModel = returnTimestamps ? ModelConverter.ToModel(timestamp) : null,
				DateIssued = timestamp.GenTime,
				DateExpires = signingCert.ValidityEnd
			};
		}

		/// <summary>
		/// Verifies the value, stages a Processing signature linked to the session, and stages a
		/// pendency holding the state and value. Nothing is saved here;
		/// RegisterSessionSignatureValuesAsync saves the batch and then enqueues it.
		/// </summary>
		private async Task<SignaturePendency> registerSignatureValueAsync(SignatureState stateObj, SignatureSubject signatureSubject, byte[] signatureValue, SignatureSession session = null) {
			await checkSignatureValueAsync(stateObj, signatureValue);
			var signature = await createProcessingSignatureAsync(stateObj, signatureSubject, session);
			var signaturePendency = new SignaturePendency {
				SignatureId = signature.Id,
				Date = DateTimeOffset.Now,
				State = stateObj.Serialize(),
				SignatureValue = signatureValue
			};
			EntitiesRepository.AddEntity(signaturePendency);

			return signaturePendency;
		}

		/// <summary>
		/// Finishes a stored pendency. An already complete signature is only logged, so a repeated
		/// delivery does not re-sign; any other status must be Processing. In both cases the
		/// session completion check runs and the pendency is deleted and saved.
		/// </summary>
		public async Task<Signature> CompleteSignatureAsync(SignaturePendency pendency) {
			var signature = await EntitiesRepository.GetRequiredSignatureAsync(pendency.SignatureId);

			if (signature.Status == DocumentStatus.Complete) {
				Logger.LogInformation("Received complete signature request for signature that is already complete: {SignatureId}", signature.Id);
			} else {
				signature.EnsureStatus(DocumentStatus.Processing);

				var signatureState = SignatureState.Deserialize(pendency.State);
				// The state inside the pendency must name the same signature as the pendency row,
				// or completion is refused.
				if (signatureState.SignatureId != pendency.SignatureId) {
					throw new InvalidOperationException($"Pending signature {pendency.Id} has an inconsistent state with {nameof(signatureState.SignatureId)} {signatureState.SignatureId}");
				}
				await completeSignatureAsync(signature, signatureState, pendency.SignatureValue);
			}

			if (signature.Session != null) {
				await checkSignatureSessionPendenciesAsync(signature.Session);
			}

			EntitiesRepository.DeleteEntity(pendency);
			await EntitiesRepository.SaveChangesAsync();

			return signature;
		}

		/// <summary>
		/// Verifies the raw signature value against the prepared hash with the certificate's public
		/// key. A mismatch throws TransactionCheckFailed, naming the hash in hex.
		/// </summary>
		private async Task checkSignatureValueAsync(SignatureState stateObj, byte[] signatureValue) {
			var toSignHash = Util.Parse(stateObj.ToSignHash);

			var cert = await _pkiContext.GetRequiredPKCertificateAsync(stateObj.CertificateId, true);
			if (!cert.SubjectPublicKey.GetCsp(toSignHash.Algorithm).VerifyHash(toSignHash.Value, signatureValue)) {
				throw new ApiException(ErrorCodesV2.TransactionCheckFailed, "Bad signature of hash " + EngineUtil.ConvertToHexString(toSignHash.Value));
			}
		}

		/// <summary>
		/// Chooses the document by subject type: a File gets a new document, created with the
		/// session's metadata as the additional metadata; a Document uses the existing one; a
		/// Signature uses its document. DataHashes is not supported.
		/// </summary>
		private async Task<Signature> createProcessingSignatureAsync(SignatureState stateObj, SignatureSubject signatureSubject, SignatureSession session = null) {
			var document = signatureSubject.Type == SignatureSubjectTypes.File
				? await createDocumentAsync(stateObj.DocumentIdentity, stateObj.Subject.File, stateObj.SignatureOptions, session?.DocumentMetadata)
				: signatureSubject.Type == SignatureSubjectTypes.Document
				? signatureSubject.Document
				: signatureSubject.Type == SignatureSubjectTypes.Signature
				? signatureSubject.Signature.Document
				: signatureSubject.Type == SignatureSubjectTypes.DataHashes
				? throw new NotSupportedException()
				: throw new NotImplementedException();


			// Re-signing reuses the existing Signature entity; it is already tracked, so it is not
			// added again.
			var signature = signatureSubject.Type != SignatureSubjectTypes.Signature ? new Signature {
				Id = stateObj.SignatureId,
				Document = document,
				Session = session
			} : signatureSubject.Signature;

			signature.Status = DocumentStatus.Processing;
			signature.CertificateId = stateObj.CertificateId;
			// The date is provisional; completeSignatureAsync replaces it with the date read from
			// the signed output.
			signature.Date = DateTimeOffset.Now;
			if (signatureSubject.Type != SignatureSubjectTypes.Signature) {
				EntitiesRepository.AddEntity(signature);
			}

			return signature;
		}



		/// <summary>
		/// Used for session documents known at creation. The signature starts as Pending with no
		/// certificate; its metadata has already been resolved by the caller.
		/// </summary>
		private async Task<Signature> createPendingSignatureAsync(DocumentIdentity identity, FileReferenceModel file, SignatureOptions signatureOptions, SignatureSession session, NameValueCollection finalMetadata) {
			var document = await createDocumentWithFinalMetadataAsync(identity, file, signatureOptions, finalMetadata);

			// create signature
			var signature = new Signature {
				Id = Util.NewId(),
				Status = DocumentStatus.Pending,
				Document = document,
				Session = session
			};

			EntitiesRepository.AddEntity(signature);

			return signature;
		}

		/// <summary>
		/// Resolves the final metadata for the identity, then creates the document with it.
		/// </summary>
		private async Task<Document> createDocumentAsync(DocumentIdentity identity, FileReferenceModel file, SignatureOptions signatureOptions, NameValueCollection additionalMetadata = null) {
			var finalMetadata = await getOrGenerateFinalMetadataAsync(identity, additionalMetadata);
			return await createDocumentWithFinalMetadataAsync(identity, file, signatureOptions, finalMetadata);
		}

		/// <summary>
		/// Builds and stages the Document row, persists the identity, and stages one metadata row
		/// per item. A missing MIME type falls back by signature type: PAdES to application/pdf,
		/// XmlDSig to application/xml, anything else to application/octet-stream.
		/// </summary>
		private async Task<Document> createDocumentWithFinalMetadataAsync(DocumentIdentity identity, FileReferenceModel file, SignatureOptions signatureOptions, NameValueCollection finalMetadata) {
			var contentType = file.MimeType;
			if (string.IsNullOrEmpty(contentType)) {
				contentType = signatureOptions.Type switch {
					SignatureTypes.Pades => "application/pdf",
					SignatureTypes.XmlDSig => "application/xml",
					_ => "application/octet-stream"
				};
			}

			var fileName = file.Name;
			// A missing file name becomes the formatted document key plus the extension mapped
			// from the content type; when the map gives no extension, the key alone is used.
			if (string.IsNullOrEmpty(fileName)) {
				var sub = await SubscriptionCache.GetAsync(identity.SubscriptionId);
				fileName = _documentKeyGeneratorProvider.GetGenerator(sub).Format(identity.DocumentKey);
				var ext = HeyRed.Mime.MimeTypesMap.GetExtension(contentType);
				if (!string.IsNullOrEmpty(ext)) {
					fileName += "." + ext;
				}
			}

			var visualRepImageThumbprint = (string)null;

			// The visual representation image is moved to blob storage so the document keeps only
			// its thumbprint; this also clears the image bytes on the options object.
			if (signatureOptions.Pdf?.VisualRepresentation != null)
				visualRepImageThumbprint = await this.SplitPadesVisualRepresentationAsync(signatureOptions.Pdf.VisualRepresentation);

			var document = new Document {
				Id = identity.DocumentId,
				DateCreated = DateTimeOffset.Now,
				SubscriptionId = identity.SubscriptionId,
				ContentType = contentType,
				FileName = fileName,
				Length = file.Length,
				SignatureType = signatureOptions.Type,
				PdfSignatureOptions = signatureOptions.Pdf,
				PdfSignatureVisualRepImageThumbprint = visualRepImageThumbprint,
				CmsSignatureOptions = signatureOptions.Cms,
			};

			// Documents get an expiry only when availability is configured.
			if (_appConfig.Value.HasDocumentAvailability)
				document.AvailableUntil = _appConfig.Value.GetDocumentAvailabilityFromNow();

			EntitiesRepository.AddEntity(document);

			// The identity is persisted in the same unit of work as the document, so the key
			// binding and the document are saved together.
			await _documentIdentificationService.PersistIdentityAsync(identity);

			// The handler may add automatic items before the rows are created, so those items are
			// stored too.
			_metadataHandler.AutoFill(finalMetadata);
			foreach (var item in finalMetadata.GetAllItems()) {
				EntitiesRepository.AddEntity(DocumentMetadata.Create(document.Id, item));
			}

			return document;
		}

		/// <summary>
		/// Produces the signed file and finalizes the signature. It writes the signed blob, signer
		/// models, original file and marked PDF, then saves, emits the completion event and
		/// enqueues the webhook. The limit is checked again here because completion may run long
		/// after preparation.
		/// </summary>
		private async Task<Signature> completeSignatureAsync(Signature signature, SignatureState stateObj, byte[] signatureValue) {
			// A mismatch is only logged; completion continues with the given signature.
			if (signature.Id != stateObj.SignatureId) {
				Logger.LogWarning(EventIds.StateSignatureIdMismatchDetected, "State signatureId mismatch detected (signatureId: {SignatureId}, stateObj.SignatureId: {StateObjSignatureId})", signature.Id, stateObj.SignatureId);
			}

			var transactionType = TransactionService.GetTransactionType(stateObj.SignatureOptions.Type);
			await _transactionLimitingService.EnsureTransactionLimitNotReachedAsync(transactionType);

			var document = signature.Document;
			// The previous last signature is captured before it is replaced, for the log at the
			// end.
			var previousSignatureId = document.LastSignatureId;

			var service = _remoteSignatureServiceProvider.GetService(stateObj.SignatureOptions.Type);
			var parameters = await getSignatureParametersAsync(stateObj);
			string signedFileDigest;
			long signedFileLength;
			DateTimeOffset dateSigned;
			Stream documentStream;
			OpenSignatureResult open;
			// The whole signed output is buffered in memory, because it is read twice: once to
			// store and hash, once to open.
			using (var buffer = new System.IO.MemoryStream()) {
				await service.CompleteAsync(parameters, stateObj.ServiceState, signatureValue, buffer);
				buffer.Seek(0, SeekOrigin.Begin);
				// The signed file is stored under the signature id while its digest and length are
				// computed in the same copy.
				documentStream = await BlobStorage.OpenWriteAsync(BlobStorageFolders.SignedFiles, signature.Id);
				using (documentStream) {
					(signedFileDigest, signedFileLength) = await buffer.CopyToAndComputeDigestAsync(documentStream, Constants.DocumentDigestAlgorithm);
				}
				buffer.Seek(0, SeekOrigin.Begin);
				// Detached CAdES output does not contain the signed data, so the original data
				// stream must be supplied to open it.
				if (parameters.Options.Type == SignatureTypes.Cades && parameters.Options.Cms.Detached) {
					documentStream = await this._signatureSubjectResolver.OpenReadToSignFileAsync(parameters.Subject);
					using (documentStream) {
						open = await service.OpenAsync(buffer, documentStream, parameters);
					}
				} else {
					open = await service.OpenAsync(buffer, parameters);
				}
				// The last signer is the one just added; its certified date reference is preferred
				// over its claimed signing time, and having neither throws.
				var generalSigner = open.Signers.Last();
				dateSigned = generalSigner.CertifiedDateReference ?? generalSigner.SigningTime ?? throw new Exception("Could not determine signature date");
			}

			// Signer models are stored under the document id, so each completion overwrites the
			// previous models for that document.
			await BlobStorage.PutAsJsonAsync(BlobStorageFolders.SignerModels, stateObj.DocumentId, open.Signers);
			if (parameters.Subject.Type == SignatureSubjectTypes.File) {
				await _fileResolver.PutAsync(stateObj.Subject.File, BlobStorageFolders.OriginalFiles, stateObj.DocumentId.ToString());
			}
			// The marked PDF prepared under a temporary id is copied under the document id, and
			// its digest and length are recorded on the document.
			if (parameters.Subject.PreparedPdfBlobId != null) {
				using var inputFileStream = await BlobStorage.OpenReadAsync(BlobStorageFolders.MarkedFiles, parameters.Subject.PreparedPdfBlobId.Value);
				using (var markedFileStream = await BlobStorage.OpenWriteAsync(BlobStorageFolders.MarkedFiles, stateObj.DocumentId)) {
					var (markedFileDigest, markedFileLength) = await inputFileStream.CopyToAndComputeDigestAsync(markedFileStream, Constants.DocumentDigestAlgorithm);
					document.MarkedFileDigest = markedFileDigest;
					document.MarkedFileLength = markedFileLength;
				}
			}

			document.SignerModelsVersion = 3;
			document.SignedFileLength = signedFileLength;

			if (stateObj.PdfAConversionMetadata != null) {
				var pdfaConversionDocumentMetadata = generatePdfAConversionDocumentMetadata(document.Id, stateObj.PdfAConversionMetadata);
				EntitiesRepository.AddEntity(pdfaConversionDocumentMetadata);
			}


			// update Signature
			signature.FileLength = signedFileLength;
			signature.FileDigest = signedFileDigest;
			signature.Status = DocumentStatus.Complete;
			signature.Date = dateSigned;

			var enqueueNotificationAction = await _webhookService.CreatePendingNotificationAsync(WebhookEventTypes.DocumentSigned, document);

			_transactionService.RegisterSignature(stateObj.SignatureOptions.Type, signatureValue);

			// A newly added signature is saved first and only then referenced as the document's
			// LastSignature, inside one transaction, so both writes apply or neither does.
			if (EntitiesRepository.Context.Entry(signature).State == EntityState.Added) {
				// If the signature is new, let's insert it in a two-step process so we can keep only a reference to existing signatures in the document
				// This avoids problems with the change tracker cascading changes

				// first, save the signature without a reference to it in the document
				using var transaction = await EntitiesRepository.Context.Database.BeginTransactionAsync();
				await EntitiesRepository.SaveChangesAsync();

				// now, finally set and save the just saved signature as the last signature of this document
				document.LastSignature = signature;
				await EntitiesRepository.SaveChangesAsync();

				// commit transaction
				await transaction.CommitAsync();

			} else {
				// The signature already exists, so we can just save the reference to it in the document
				document.LastSignature = signature;
				await EntitiesRepository.SaveChangesAsync();
			}

			// The event is emitted only after the save, so waiters in GetOrWaitForSignatureAsync
			// reload a committed Complete status.
			await _eventNotificationService.EmitSignatureCompletedAsync(signature.Id);

			// The webhook notification was created before the save but is enqueued only after it.
			enqueueNotificationAction();
			// Re-signing the same signature logs a self-override; replacing a different signature
			// logs that the older signed blob remains in storage.
			if (previousSignatureId != null) {
				if (previousSignatureId == signature.Id) {
					Logger.LogWarning(EventIds.SignatureSelfOverrideDetected, "Signature self-override detected, signatureId: {SignatureId}", signature.Id);
				} else {
					Logger.LogWarning(EventIds.DanglingSignedFileBlob, $"Superseded signed file blob {previousSignatureId} was left dangling");
				}
			}

			return signature;
		}

		/// <summary>
		/// PDF/A conversion details are kept as a document metadata item named
		/// PdfAConversionMetadata holding the serialized value.
		/// </summary>
		private static DocumentMetadata generatePdfAConversionDocumentMetadata(Guid documentId, ClientAppApi.Documents.PdfAConversionMetadata conversionMetadata) {
			return DocumentMetadata.Create(documentId, "PdfAConversionMetadata", ClientAppApi.Documents.PdfAConversionMetadata.Serialize(conversionMetadata));
		}

		/// <summary>
		/// A Pending signature is an error and Complete is returned at once. For Processing, the
		/// completion wait is subscribed before the reload so a completion between read and
		/// subscribe is not missed. The entity is detached each time to force a fresh database
		/// read.
		/// </summary>
		public async Task<Signature> GetOrWaitForSignatureAsync(string state) {
			var stateObj = SignatureState.Deserialize(state);
			var signature = await EntitiesRepository.GetRequiredSignatureAsync(stateObj.SignatureId);
			if (signature.Status == DocumentStatus.Pending) {
				throw new ApiException(ErrorCodesV2.SignatureNotComplete, $"The signature {signature.Id} is still pending");
			} else if (signature.Status == DocumentStatus.Processing) {
				var whenCompleted = _eventNotificationService.WhenSignatureCompletedAsync(stateObj.SignatureId);

				EntitiesRepository.Context.Entry(signature).State = EntityState.Detached;
				signature = await EntitiesRepository.GetSignatureAsync(stateObj.SignatureId);

				if (signature.Status == DocumentStatus.Processing) {
					var timeout = Task.Delay(_appConfig.Value.SignatureCompletionWaitTimeout);
					// If the timeout finishes first, the caller gets SignatureCompletionTimeout
					// and may retry.
					if (await Task.WhenAny(whenCompleted, timeout) != whenCompleted) {
						throw new ApiException(ErrorCodesV2.SignatureCompletionTimeout, "The signature completion has been delayed. Please try again in a few seconds.");
					}

					EntitiesRepository.Context.Entry(signature).State = EntityState.Detached;
					signature = await EntitiesRepository.GetSignatureAsync(stateObj.SignatureId);
				}
			}
			return signature;
		}

		/// <summary>
		/// Rebuilds the signing parameters from the state alone, reloading the subject,
		/// certificate, arbitrator and access link as PrepareSignatureAsync had them.
		/// </summary>
		private async Task<SignatureParameters> getSignatureParametersAsync(SignatureState state) {

			var subject = await ResolveSignatureSubjectAsync(state.Subject);

			var sub = await SubscriptionCache.GetAsync(state.SubscriptionId);
			var documentKeyGenerator = _documentKeyGeneratorProvider.GetGenerator(sub);

			var cert = await _pkiContext.GetRequiredPKCertificateAsync(state.CertificateId, true);
			var trustArbitrator = await _trustArbitratorProvider.CreateFromSecurityContextAsync(state.SecurityContextId);

			return new SignatureParameters {
				Subject = subject,
				Certificate = cert,
				TrustArbitrator = trustArbitrator,
				AccessLink = getAccessLink(state.DocumentKey, documentKeyGenerator),
				Options = state.SignatureOptions
			};
		}

		/// <summary>
		/// The path begins with "/", so it replaces any path on the site URI rather than being
		/// appended to it.
		/// </summary>
		private string getAccessLink(string documentKey, IDocumentKeyGenerator documentKeyGenerator) {
			return new Uri(GeneralConfig.Value.GetSiteUri(), "/docs/" + documentKeyGenerator.Format(documentKey)).AbsoluteUri;
		}

		/// <summary>
		/// Decodes the submitted bytes, then stores and optionally validates the certificate
		/// through the overload below.
		/// </summary>
		public async Task<(Certificate certificateEntity, PKCertificate certificateObj)> SubmitCertificateForSignatureAsync(byte[] certificate, bool ignoreRevocationStatusUnknown, ITrustArbitrator trustArbitrator = null) {
			var certObj = await _pkiContext.DecodePKCertificateExternalAsync(certificate, true);
			var certEntity = await SubmitCertificateForSignatureAsync(certObj, ignoreRevocationStatusUnknown, trustArbitrator);
			return (certificateEntity: certEntity, certificateObj: certObj);
		}

		/// <summary>
		/// The entity is obtained before validation, so it exists even when validation then throws.
		/// A null arbitrator skips validation entirely, and ignoring unknown revocation downgrades
		/// that item to a warning.
		/// </summary>
		public async Task<Certificate> SubmitCertificateForSignatureAsync(PKCertificate certObj, bool ignoreRevocationStatusUnknown, ITrustArbitrator trustArbitrator = null) {
			var certEntity = await _certificatesRepository.GetOrCreateEntityAsync(certObj);

			if (trustArbitrator != null) {
				var options = new CertificateValidationOptions(trustArbitrator);
				if (ignoreRevocationStatusUnknown) {
					options.SetFailureLevel(ValidationItemTypes.CertificateRevocationStatusUnknown, ValidationFailureLevels.Warning);
				}
				var validationResults = certObj.Validate(options);
				if (!validationResults.IsValid) {
					throw new CertificateValidationException(certObj, validationResults);
				}
			}

			return certEntity;
		}

		/// <summary>
		/// Images are stored by content thumbprint, so identical images are kept once. The caller's
		/// model is changed: its image bytes are cleared after storing. Without image content, null
		/// is returned and nothing is stored.
		/// </summary>
		public async Task<string> SplitPadesVisualRepresentationAsync(PadesVisualRepresentationModel padesVisualRep) {
			string imageThumbprint = null;
			var imageContent = padesVisualRep.Image?.Resource?.Content;
			if (imageContent != null) {
				imageThumbprint = Util.ComputeThumbprint(imageContent);
				var imageExists = await this.BlobStorage.ExistsAsync(BlobStorageFolders.VisualRepresentationImages, imageThumbprint);
				if (!imageExists)
					await this.BlobStorage.PutAsync(BlobStorageFolders.VisualRepresentationImages, imageThumbprint, imageContent);

				padesVisualRep.Image.Resource.Content = null;
			}
			return imageThumbprint;
		}

		#endregion

		#region Signature Sessions

		/// <summary>
		/// Cloud-only sessions are refused when no trust services are configured.
		/// </summary>
		public static void EnsureCloudCertificatesOnlyIsSupported(CreateSignatureSessionRequest request, TrustServicesOptions trustServicesOptions) {
			if (request.CloudCertificatesOnly && !trustServicesOptions.HasConfiguredServices()) {
				throw new ApiException(ErrorCodesV2.InvalidArgument, "CloudCertificatesOnly was specified but no cloud certificate providers are configured on this instance");
			}
		}



		/// <summary>
		/// Blocks the local-certificate path for sessions limited to cloud certificates.
		/// </summary>
		public static void EnsureLocalCertificatesAreAccepted(SignatureSession session) {
			if (session.CloudCertificatesOnly) {
				throw new ApiException(ErrorCodesV2.SignatureSessionsCloudOnly, "This signature session was created with CloudCertificatesOnly and only accepts cloud certificates");
			}
		}

		/// <summary>
		/// Requires a normal request subscription. When documents are listed up front, uploads are
		/// disabled and each document gets an identity, metadata, a Pending signature and a stored
		/// original file. Everything is saved by a single SaveChangesAsync at the end.
		/// </summary>
		public async Task<SignatureSession> CreateSignatureSessionAsync(CreateSignatureSessionRequest request) {
			EnsureNormalSubscriptionSpecified();

			EnsureCloudCertificatesOnlyIsSupported(request, _trustServicesOptions.Value);

			var sub = await SubscriptionCache.GetAsync(RequestSubscription.Value.NormalSubscriptionId);
			var securityContext = await _securityContextService.GetForRequestAsync(request.SecurityContextId);

			var disableUploads = request.Documents != null && request.Documents.Any();

			// Certificate requirements are checked when the session is created, so bad
			// requirements fail early.
			var certificateRequirements = this._certificateRequirementsHandler.ValidateRequirements(request.CertificateRequirements);

			string visualRepImageThumbprint = null;
			if (request.PdfSignatureOptions?.VisualRepresentation != null)
				visualRepImageThumbprint = await SplitPadesVisualRepresentationAsync(request.PdfSignatureOptions.VisualRepresentation);

			var session = new SignatureSession {
				Id = Util.NewId(),
				SubscriptionId = sub.Id,
				SystemVersion = _systemInfoProvider.GetFullProductVersion(),
				ClientVersion = _requestContext.ClientVersion,
				Status = SignatureSessionStatus.Pending,
				DateCreated = DateTimeOffset.Now,
				DateExpires = DateTimeOffset.Now + _appConfig.Value.SignatureSessionValidity,
				SecurityContext = securityContext,
				EnableBackgroundProcessing = request.EnableBackgroundProcessing,
				DisableDownloads = request.DisableDownloads,
				CloudCertificatesOnly = request.CloudCertificatesOnly,
				DisableUploads = disableUploads,
				CertificateRequirements = certificateRequirements,
				PdfSignatureOptions = request.PdfSignatureOptions,
				PdfSignatureVisualRepImageThumbprint = visualRepImageThumbprint,
				CmsSignatureOptions = request.CmsSignatureOptions,
				DocumentMetadata = parseAndValidateInitialMetadata(request.DocumentMetadata)
			};

			// When users will upload files without key input, final metadata validation is run now
			// only as a check; the result is discarded, but a failure throws before anything is
			// stored.
			if (!(disableUploads || (sub.AcceptableFileNamePatterns != null && sub.AcceptableFileNamePatterns.Any(p => p.AllowKeyInput)))) {
				await generateFinalMetadataAsync(session.DocumentMetadata);
			}

			// Return URL and callback argument are stored through the data protection provider.
			session.SetReturnUrl(request.ReturnUrl, _dataProtectionProvider);
			session.SetCallbackArgument(request.CallbackArgument, _dataProtectionProvider);

			await EntitiesRepository.AddEntityAsync(session);

			this.addEvent(EventTypes.SignatureSessionCreate, session);

			var filesByKey = new Dictionary<Guid, FileReferenceModel>();
			if (disableUploads) {

				// auto-create document-related records
				var documentIdentities = new Dictionary<SignatureSessionDocumentData, DocumentIdentity>();
				foreach (var data in request.Documents) {
					documentIdentities[data] = await _documentIdentificationService.CreateIdentityAsync(sub, data.DocumentKey);
				}
				var documentMetadatas = new Dictionary<SignatureSessionDocumentData, NameValueCollection>();
				foreach (var data in request.Documents) {
					if (data.Id != null && data.File != null) {
						throw new ApiException(ErrorCodesV2.InvalidArgument, "Cannot specify both Id and File");
					}
					if (data.Id != null) {
						throw new ApiException(ErrorCodesV2.NotImplemented, "Signing existing documents is not currently supported");
					}
					// Each document's metadata comes from its key's provisional metadata or from
					// the defaults merged with its own entries.
					documentMetadatas[data] = await getOrGenerateFinalMetadataAsync(documentIdentities[data], parseMetadata(data.Metadata));
				}
				// create signatures for each document
				foreach (var data in request.Documents) {
					var normalizedFile = await this._fileResolver.NormalizeAsync(data.File);
					var signatureType = data.SignatureType ?? _remoteSignatureServiceProvider.GetRecommendedSignatureTypeForDocument(normalizedFile.MimeType);
					var signatureOptions = new SignatureOptions(signatureType);
					// CAdES and PAdES take per-document options first and fall back to the
					// session's options; other types keep the defaults from SignatureOptions.
					if (signatureType == SignatureTypes.Cades) {
						signatureOptions.Cms = data.CmsSignatureOptions ?? request.CmsSignatureOptions;
					} else if (signatureType == SignatureTypes.Pades) {
						signatureOptions.Pdf = data.PdfSignatureOptions ?? request.PdfSignatureOptions;
						// When a document omits ConvertToPdfA, it inherits the session's value;
						// this writes onto whichever PDF options object was chosen above.
						if (request.PdfSignatureOptions?.ConvertToPdfA != null && data.PdfSignatureOptions?.ConvertToPdfA == null) {
							signatureOptions.Pdf.ConvertToPdfA = request.PdfSignatureOptions.ConvertToPdfA;
						}
					}

					var signature = await createPendingSignatureAsync(documentIdentities[data], normalizedFile, signatureOptions, session, documentMetadatas[data]);

					filesByKey.Add(signature.Document.Id, normalizedFile);
				}
				// Originals are stored under their document ids in OriginalFiles, where the
				// signing path later reads them.
				foreach (var file in filesByKey) {
					using var fs = await _fileResolver.OpenReadAsync(file.Value);
					await BlobStorage.PutAsync(BlobStorageFolders.OriginalFiles, file.Key, fs);
				}
			}

			await EntitiesRepository.SaveChangesAsync();

			return session;
		}

		/// <summary>
		/// Throws ApiException SignatureSessionNotFound instead of returning null.
		/// </summary>
		public async Task<SignatureSession> GetSignatureSessionAsync(Guid id) {
			var session = await EntitiesRepository.GetSignatureSessionAsync(id);
			if (session == null) {
				throw new ApiException(ErrorCodesV2.SignatureSessionNotFound, $"Signature session not found: {id}");
			}
			return session;
		}

		/// <summary>
		/// The cloud-only check runs before the bytes are decoded.
		/// </summary>
		public async Task<(Certificate certificateEntity, PKCertificate certificateObj)> SubmitCertificateForSignatureSessionAsync(SignatureSession session, byte[] certificate) {
			EnsureLocalCertificatesAreAccepted(session);
			var certObj = await _pkiContext.DecodePKCertificateExternalAsync(certificate, true);
			var certEntity = await SubmitCertificateForSignatureSessionAsync(session, certObj);
			return (certificateEntity: certEntity, certificateObj: certObj);
		}

		/// <summary>
		/// Checks run in order: session requirements, then trust validation under the session's
		/// security context. When attribute certificates are required, one is fetched for the
		/// metadata signing will use, so a failure from that provider surfaces at this step.
		/// </summary>
		public async Task<Certificate> SubmitCertificateForSignatureSessionAsync(SignatureSession session, PKCertificate certObj) {
			// we already have the certificate bytes here, so save the cert right away
			var certEntity = await _certificatesRepository.GetOrCreateEntityAsync(certObj);

			if (!_certificateRequirementsHandler.CheckCertificate(certObj, session.CertificateRequirements, out var unfulfilledRequirement)) {
				throw new CertificateRequirementUnfulfilledException(certObj, unfulfilledRequirement);
			}

			var trustArbitrator = await this._trustArbitratorProvider.CreateFromSecurityContextAsync(session.SecurityContextId);
			var options = new CertificateValidationOptions(trustArbitrator);
			if (session.SecurityContext.IgnoreRevocationStatusUnknown) {
				options.SetFailureLevel(ValidationItemTypes.CertificateRevocationStatusUnknown, ValidationFailureLevels.Warning);
			}
			var validationResults = certObj.Validate(options);
			if (!validationResults.IsValid) {
				throw new CertificateValidationException(certObj, validationResults);
			}
			if (_appConfig.Value.AttributeCertificateInclusion == AttributeCertificateInclusionOptions.Required) {
				NameValueCollection metadata;
				// With predefined documents, the first signature's document metadata is used;
				// otherwise the session's own metadata is.
				if (session.DisableUploads) {
					var sig = await EntitiesRepository.GetSignatureSessionFirstSignatureAsync(session.Id);
					metadata = await GetDocumentMetadataAsync(sig.Document);
				} else {
					metadata = session.DocumentMetadata;
				}
				await _attributeCertificateProvider.GetAttributeCertificateAsync(certObj, metadata);
			}

			return certEntity;
		}

		/// <summary>
		/// Completes the trust service authorization, picks a certificate, and runs the same
		/// session checks as local certificates. The returned string holds the saved trust session
		/// and the certificate alias, and the caller passes it back later to
		/// PerfomCloudSessionsSignaturesAsync.
		/// </summary>
		public async Task<(Certificate certificateEntity, PKCertificate certificateObj, string savedSession)> CompleteCloudCertificateAuthForSignatureSessionAsync(SignatureSession session, string code, string state) {
			var trustServiceSession = await _trustServicesManager.CompleteAuthAsync(code, state);

			var certificates = await trustServiceSession.GetCertificatesAsync();
			var certificate = getPreferredCertificate(certificates);

			var certificateEntity = await SubmitCertificateForSignatureSessionAsync(session, certificate);

			var completeState = new TrustServiceSessionState {
				SavedSession = trustServiceSession.Save(),
				CertificateAlias = certificate.Alias
			};

			return (certificateEntity, certificateObj: certificate, savedSession: completeState.Serialize());
		}

		/// <summary>
		/// Prefers the certificate in effect with the latest start; if none is in effect, the one
		/// with the latest end. An empty input yields null.
		/// </summary>
		private T getPreferredCertificate<T>(IEnumerable<T> certificates) where T : PKCertificate {
			return certificates.Where(c => c.InEffect()).OrderByDescending(c => c.ValidityStart).FirstOrDefault() ??
					certificates.OrderByDescending(c => c.ValidityEnd).FirstOrDefault();
		}





		/// <summary>
		/// The first request fixes the session's certificate, and any later request with another
		/// certificate throws. Pendencies are staged for every request, saved together, and
		/// enqueued only after the save.
		/// </summary>
		public async Task RegisterSessionSignatureValuesAsync(SignatureSession session, IEnumerable<CompleteSignatureRequestV2> requests) {

			session.DateSignaturesStarted = DateTimeOffset.Now;

			var pendencies = new List<SignaturePendency>();
			foreach (var request in requests) {

				var signatureState = SignatureState.Deserialize(request.State);
				var signatureSubject = await ResolveSignatureSubjectAsync(signatureState.Subject);

				if (!session.CertificateId.HasValue) {
					session.CertificateId = signatureState.CertificateId;
				} else if (signatureState.CertificateId != session.CertificateId.Value) {
					throw new ApiException(ErrorCodesV2.SignatureSessionsCloudOnly, "Cannot sign documents with different certificates on the same signature session");
				}
				var pendency = await registerSignatureValueAsync(signatureState, signatureSubject, request.Signature, session);
				pendencies.Add(pendency);
			}
			await EntitiesRepository.SaveChangesAsync();
			pendencies.ForEach(pc => pc.Enqueue());
		}

		/// <summary>
		/// The stored trust session signs all hashes in one batch; signatures[i] is paired with the
		/// i-th request, so the request order must not change between the two enumerations.
		/// </summary>
		public async Task PerfomCloudSessionsSignaturesAsync(SignatureSession session, string unprotectedTrustServiceSession, IEnumerable<CompleteCloudSignatureRequest> requests) {
			var state = TrustServiceSessionState.Deserialize(unprotectedTrustServiceSession);

			var trustServicesSession = _trustServicesManager.LoadSession(state.SavedSession);

			var signatures = await trustServicesSession.SignHashBatchAsync(state.CertificateAlias, requests.Select(r => Util.Parse(r.ToSignHash)));
			var completeRequests = requests.Select((r, i) => new CompleteSignatureRequestV2() {
				State = r.State,
				Signature = signatures[i]
			});

			await RegisterSessionSignatureValuesAsync(session, completeRequests);
		}

		/// <summary>
		/// Only a Pending session can be cancelled. The completion event is emitted so any waiter
		/// in WaitForSessionCompletionAsync wakes.
		/// </summary>
		public async Task CancelSignatureSessionAsync(SignatureSession session) {
			session.EnsureStatus(SignatureSessionStatus.Pending, false);
			session.Status = SignatureSessionStatus.Cancelled;
			await EntitiesRepository.SaveChangesAsync();
			await _eventNotificationService.EmitSignatureSessionCompletedAsync(session.Id);
		}

		/// <summary>
		/// Moves Pending to Closed and then tries to complete the session; when no signature is
		/// still Processing, it becomes Completed at once.
		/// </summary>
		public async Task CompleteSignatureSessionAsync(SignatureSession session) {
			session.EnsureStatus(SignatureSessionStatus.Pending, false);
			session.Status = SignatureSessionStatus.Closed;
			await EntitiesRepository.SaveChangesAsync();

			await this.checkSignatureSessionPendenciesAsync(session);
		}

		/// <summary>
		/// Pending is an error. Closed waits for completion, subscribing before the reload so an
		/// event between read and subscribe is not missed. Completed and Cancelled return
		/// immediately.
		/// </summary>
		public async Task<SignatureSession> WaitForSessionCompletionAsync(SignatureSession session) {
			if (session.Status == SignatureSessionStatus.Pending) {
				throw new ApiException(ErrorCodesV2.SignatureSessionsCloudOnly, $"The signature session {session.Id} is still pending");
			}

			// wait for the session to be complete first
			if (session.Status == SignatureSessionStatus.Closed) {
				var whenCompleted = _eventNotificationService.WhenSignatureSessionCompletedAsync(session.Id);

				EntitiesRepository.Context.Entry(session).State = EntityState.Detached;
				session = await EntitiesRepository.GetRequiredSignatureSessionAsync(session.Id);

				if (session.Status == SignatureSessionStatus.Closed) {
					var timeout = Task.Delay(_appConfig.Value.SessionCompletionWaitTimeout);
					if (await Task.WhenAny(whenCompleted, timeout) != whenCompleted) {
						throw new ApiException(ErrorCodesV2.SignatureCompletionTimeout, "The signature session is being processed in background. Please try again in a few seconds.");
					}

					EntitiesRepository.Context.Entry(session).State = EntityState.Detached;
					session = await EntitiesRepository.GetRequiredSignatureSessionAsync(session.Id);
				}
			}
			return session;
		}

		/// <summary>
		/// Percentage of the session's signatures that are complete: for example, 3 of 4 gives
		/// 75.0. A session with no signatures gives 0.
		/// </summary>
		public async Task<double> GetSessionCompletionProgressAsync(SignatureSession session) {
			var signatures = await EntitiesRepository.GetSignatureSessionSignaturesAsync(session.Id);
			return signatures.Count > 0 ? 100d * (signatures.Count(d => d.Status == DocumentStatus.Complete)) / signatures.Count : 0;
		}

		/// <summary>
		/// The date range is inclusive at StartDate and exclusive at EndDate; each filter applies
		/// only when its parameter is set.
		/// </summary>
		public async Task<Spa.Api.PaginatedSearchResponse<SignatureSessionSummary>> ListPaginatedSignatureSessionsAsync(ClientAppApi.SignatureSessions.SignatureSessionSearchParams searchParams) {

			IQueryable<SignatureSession> query = this.EntitiesRepository.SignatureSessions;
			if (RequestSubscription.HasValue) {
				query = query.Where(ss => ss.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
			}
			if (searchParams.Status != null) {
				query = query.Where(ss => ss.Status == searchParams.Status);
			}
			if (searchParams.StartDate != null) {
				query = query.Where(ss => searchParams.StartDate.Value.UtcDateTime <= ss.DateCreatedUtc);
			}
			if (searchParams.EndDate != null) {
				query = query.Where(ss => ss.DateCreatedUtc < searchParams.EndDate.Value.UtcDateTime);
			}

			var response = await query.ToDtoPaginatedSearchResponseByDateAsync(
					ss => ss.DateCreatedUtc,
					ss => ModelConverter.ToSummary(ss)
					, ss => ss.DateCreated
					, searchParams);

			return response;
		}

		/// <summary>
		/// Moves a Closed session to Completed with a single conditional UPDATE, and only when no
		/// signature of the session is Processing. Concurrent callers therefore cannot both
		/// succeed: only the one that updates a row emits the event and gets true. Pending
		/// signatures do not block completion.
		/// </summary>
		private async Task<bool> checkSignatureSessionPendenciesAsync(SignatureSession session) {
			var now = DateTimeOffset.Now;
			var rowsUpdated = await EntitiesRepository.Context.Database.ExecuteSqlInterpolatedAsync($@"
				UPDATE ""SignatureSessions""
				SET
					""StatusCode"" = {EnumEncoding.GetCode(SignatureSessionStatus.Completed)},
					""DateCompletedUtc"" = {now.UtcDateTime}
				WHERE
					""Id"" = {session.Id}
					AND ""StatusCode"" = {EnumEncoding.GetCode(SignatureSessionStatus.Closed)}
					AND NOT EXISTS (SELECT 1 FROM ""Signatures"" WHERE ""SessionId"" = {session.Id} AND ""StatusCode"" = {EnumEncoding.GetCode(DocumentStatus.Processing)})
			");

			if (rowsUpdated == 0) {
				return false;
			}

			// The tracked entity is given the same values as the database and marked Unchanged, so
			// a later save does not write them again.
			session.Status = SignatureSessionStatus.Completed;
			session.DateCompleted = now;
			EntitiesRepository.Context.Entry(session).State = EntityState.Unchanged;

			await _eventNotificationService.EmitSignatureSessionCompletedAsync(session.Id);
			return true;
		}

		#endregion

		#region Webhooks
		/// <summary>
		/// Throws ApiException WebhookNotificationNotFound instead of returning null.
		/// </summary>
		public async Task<WebhookNotification> GetWebhookNotificationAsync(Guid id) {
			var notification = await EntitiesRepository.GetWebhookNotificationAsync(id);
			if (notification == null) {
				throw new ApiException(ErrorCodesV2.WebhookNotificationNotFound, $"Webhook notification not found: {id}");
			}
			return notification;
		}

		/// <summary>
		/// Reads the stored error response of the last failed delivery and decodes it with the
		/// site's webhook response encoding.
		/// </summary>
		public async Task<string> GetWebhookNotificationResponseAsync(WebhookNotification notification) {
			var responseBytes = await BlobStorage.GetAsync(BlobStorageFolders.WebhookResponses, notification.LastErrorResponseBlobId);
			return Constants.WebhookResponseEncoding.GetString(responseBytes);
		}

		/// <summary>
		/// Scoped to a normal request subscription when one is set; otherwise notifications of
		/// every subscription are listed.
		/// </summary>
		public async Task<Spa.Api.PaginatedSearchResponse<WebhookNotificationSummary>> ListWebhookNotificationsAsync(Spa.Api.PaginatedSearchParams searchParams) {
			IQueryable<WebhookNotification> query = EntitiesRepository.WebhookNotifications;
			if (RequestSubscription.HasValue) {
				EnsureNormalSubscriptionSpecified();
				query = query.Where(w => w.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
			}

			return await query.ToListPaginatedAsync(searchParams, w => w.DateEmittedUtc, ModelConverter.ToSummary);
		}
		#endregion

		#region File validation events
		/// <summary>
		/// Throws ApiException FileValidationEventNotFound instead of returning null.
		/// </summary>
		public async Task<FileValidationEvent> GetFileValidationEventAsync(Guid id) {
			var validationEvent = await EntitiesRepository.FileValidationLog.FirstOrDefaultAsync(e => e.Id == id);
			if (validationEvent is null) {
				throw new ApiException(ErrorCodesV2.FileValidationEventNotFound, $"File validation event not found: {id}");
			}
			return validationEvent;
		}

		/// <summary>
		/// Scoped like the webhook list, and ordered by event date for pagination.
		/// </summary>
		public async Task<Spa.Api.PaginatedSearchResponse<FileValidationEventSummary>> ListFileValidationEventsAsync(Spa.Api.PaginatedSearchParams searchParams) {
			IQueryable<FileValidationEvent> query = EntitiesRepository.FileValidationLog;
			if (RequestSubscription.HasValue) {
				EnsureNormalSubscriptionSpecified();
				query = query.Where(f => f.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
			}

			return await query.ToListPaginatedAsync(searchParams, f => f.DateUtc, ModelConverter.ToSummary);
		}
		#endregion

		#region Utility classes
		/// <summary>
		/// Represents the state of the signing process from preparing to signing to completion.
		/// </summary>
		private class SignatureState {
			/// <summary>
			/// The short JSON names keep the state string compact. It travels to the caller and
			/// back, and it is also stored in SignaturePendency.State, so renaming a property
			/// breaks states already issued.
			/// </summary>
			[JsonProperty("o")]
			public SignatureOptions SignatureOptions { get; set; }
			[JsonProperty("ss")]
			public string ServiceState { get; set; }

			[JsonProperty("sub")]
			public Guid SubscriptionId { get; set; }
			[JsonProperty("ctx")]
			public Guid SecurityContextId { get; set; }
			[JsonProperty("s")]
			public SignatureSubjectModel Subject { get; set; }
			[JsonProperty("c")]
			public Guid CertificateId { get; set; }
			[JsonProperty("id")]
			public Guid DocumentId { get; set; }
			[JsonProperty("sid")]
			public Guid SignatureId { get; set; }
			[JsonProperty("k")]
			public string DocumentKey { get; set; }
			[JsonProperty("kid")]
			public Guid? DocumentKeyId { get; set; }
			[JsonProperty("h")]
			public DigestAlgorithmAndValueModel ToSignHash { get; set; }
			[JsonProperty("pcm")]
			public ClientAppApi.Documents.PdfAConversionMetadata PdfAConversionMetadata { get; set; }

			/// <summary>
			/// Ignored in JSON; the identity is flattened into the four serialized properties and
			/// rebuilt from them on read.
			/// </summary>
			[JsonIgnore]
			public DocumentIdentity DocumentIdentity {
				get {
					return new DocumentIdentity(this.SubscriptionId, this.DocumentId, this.DocumentKey, this.DocumentKeyId);
				}
				set {
					this.SubscriptionId = value.SubscriptionId;
					this.DocumentId = value.DocumentId;
					this.DocumentKey = value.DocumentKey;
					this.DocumentKeyId = value.DocumentKeyId;
				}
			}


			public string Serialize() {
				return JsonConvert.SerializeObject(this);
			}

			public static SignatureState Deserialize(string s) {
				return JsonConvert.DeserializeObject<SignatureState>(s);
			}
		}

		/// <summary>
		/// Holds the saved trust service session and the chosen certificate alias between
		/// authorization and batch signing.
		/// </summary>
		private class TrustServiceSessionState {
			[JsonProperty("s")]
			public string SavedSession { get; set; }
			[JsonProperty("c")]
			public string CertificateAlias { get; set; }

			public string Serialize() {
				return JsonConvert.SerializeObject(this);
			}

			public static TrustServiceSessionState Deserialize(string s) {
				return JsonConvert.DeserializeObject<TrustServiceSessionState>(s);
			}
		}
		#endregion

	}
}
