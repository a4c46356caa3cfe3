/*
 * Exposes HTTP endpoints for document keys: allocating one or several keys with provisional
 * metadata, looking a key up with or without login, and listing unused keys. Both lookups go
 * through findAsync, which resolves the key, runs an optional authorization callback, formats the
 * key with its subscription's generator, checks and registers a view transaction, saves, and then
 * fills in either the provisional metadata or the converted document. The public lookup then adds
 * signers and passes document and signers through MakePublic. The authenticated lookup checks
 * ReadOwnDocument only when the app runs with IsCloud set.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.DocumentKeys;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Business;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Controllers;

[ApiController]
[Route("api/document-keys")]
public class DocumentKeysController : BusinessController
{
	private readonly EntitiesRepository entitiesRepository;

	private readonly IAuthorizationService authService;

	private readonly IOptions<AppGeneralConfig> appConfig;

	private readonly ModelConverter modelConverter;

	private readonly ScopedModelConverter scopedModelConverter;

	private readonly ModelRepository modelRepository;

	private readonly DocumentKeyGeneratorProvider documentKeyGeneratorProvider;

	private readonly SubscriptionCache subscriptionCache;

	private readonly TransactionService transactionService;

	private readonly TransactionLimitingService transactionLimitingService;

	private readonly RequestContext requestContext;

	public DocumentKeysController(BusinessService businessService, EntitiesRepository entitiesRepository, IAuthorizationService authService, IOptions<AppGeneralConfig> appConfig, ModelConverter modelConverter, ScopedModelConverter scopedModelConverter, ModelRepository modelRepository, DocumentKeyGeneratorProvider documentKeyGeneratorProvider, SubscriptionCache subscriptionCache, TransactionService transactionService, TransactionLimitingService transactionLimitingService, RequestContext requestContext)
		: base(businessService)
	{
		this.entitiesRepository = entitiesRepository;
		this.authService = authService;
		this.appConfig = appConfig;
		this.modelConverter = modelConverter;
		this.scopedModelConverter = scopedModelConverter;
		this.modelRepository = modelRepository;
		this.documentKeyGeneratorProvider = documentKeyGeneratorProvider;
		this.subscriptionCache = subscriptionCache;
		this.transactionService = transactionService;
		this.transactionLimitingService = transactionLimitingService;
		this.requestContext = requestContext;
	}

	[DocumentedApi]
	[HttpPost]
	public async Task<DocumentKeyModel> AllocateKey([FromBody] AllocateDocumentKeyRequest request)
	{
		// Reuses batch allocation with a count of 1 and returns the single key from the list;
		// First throws if that list comes back empty.
		return (await base.BusinessService.AllocateDocumentKeysAsync(1, request.ProvisionalMetadata)).First();
	}

	[DocumentedApi]
	[HttpPost("batch")]
	public Task<List<DocumentKeyModel>> AllocateBatch([FromBody] AllocateDocumentKeyBatchRequest request)
	{
		// Count and provisional metadata are forwarded unchanged; this action does no range check
		// on Count itself.
		return base.BusinessService.AllocateDocumentKeysAsync(request.Count, request.ProvisionalMetadata);
	}

	[DocumentedApi]
	[HttpGet("{key}")]
	public async Task<DocumentKeyQueryResponse> Find(string key)
	{
		// The callback runs only once the key is found, so an unknown key returns Found = false
		// with no permission check, and the check itself applies only when IsCloud is set.
		var (documentKeyQueryResponse, _) = await findAsync<DocumentKeyQueryResponse>(key, async delegate(DocumentKey docKey)
		{
			if (appConfig.Value.IsCloud)
			{
				await authService.RequirePermissionAsync(base.User, docKey, Permissions.ReadOwnDocument);
			}
		});
		return documentKeyQueryResponse;
	}

	[AllowAnonymous]
	[HttpGet("public/{key}")]
	public async Task<PublicDocumentKeyQueryResponse> PublicFind(string key)
	{
		// No authorization callback is passed, so this anonymous lookup goes straight on to
		// transaction accounting.
		var (result, foundDocument) = await findAsync<PublicDocumentKeyQueryResponse>(key);
		PublicDocumentKeyQueryResponse response = result;
		Document document = foundDocument;
		// Document is non-null only when the key has a document attached; a pending key keeps its
		// provisional metadata and gets no signers.
		if (document != null)
		{
			response.Signers = await modelRepository.GetDocumentSignersAsync(document);
			// Signers are assigned before MakePublic runs, because both the document and the
			// signers list are passed through it.
			modelConverter.MakePublic(response.Document);
			modelConverter.MakePublic(response.Signers);
		}
		return response;
	}

	/// <summary>
	/// Shared lookup for both find endpoints; returns the filled response and, when the key has a
	/// document, the loaded entity so callers can load more from it.
	/// </summary>
	private async Task<(TResponse Response, Document Document)> findAsync<TResponse>(string key, Func<DocumentKey, Task> authActionAsync = null) where TResponse : DocumentKeyQueryResponse
	{
		// Activator.CreateInstance needs a public parameterless constructor on TResponse; the
		// generic constraint only guarantees it derives from DocumentKeyQueryResponse.
		TResponse response = Activator.CreateInstance<TResponse>();
		DocumentKey documentKey = await entitiesRepository.FindDocumentKeyAsync(Util.ParseDocumentKey(key));
		// A missing key returns early with Found = false; no subscription is loaded and no
		// transaction is checked or registered.
		if (documentKey == null)
		{
			response.Found = false;
			return (Response: response, Document: null);
		}
		response.Found = true;
		response.HasDocument = documentKey.HasDocument;
		if (authActionAsync != null)
		{
			// Authorization comes before the subscription lookup and transaction accounting, so an
			// exception thrown here stops the lookup before anything is counted.
			await authActionAsync(documentKey);
		}
		Subscription subscription = await subscriptionCache.GetAsync(documentKey.SubscriptionId);
		response.FormattedKey = documentKeyGeneratorProvider.GetGenerator(subscription).Format(documentKey.Value);
		// The request subscription is overridden with the key's subscription before the limit
		// check and registrations below run.
		requestContext.OverrideRequestSubscription(subscription.Id);
		// Example: a key with a document counts as ViewDocument; a key still waiting for one
		// counts as ViewDocumentAwaiting.
		TransactionTypesV2 type = (response.HasDocument ? TransactionTypesV2.ViewDocument : TransactionTypesV2.ViewDocumentAwaiting);
		await transactionLimitingService.EnsureTransactionLimitNotReachedAsync(type);
		if (response.HasDocument)
		{
			transactionService.RegisterDocumentLookup(response.FormattedKey);
		}
		else
		{
			transactionService.RegisterPendingDocumentLookup(response.FormattedKey);
		}
		// Changes are saved before the metadata or document is loaded, so a failure in those loads
		// happens after the save.
		await entitiesRepository.SaveChangesAsync();
		if (!documentKey.HasDocument)
		{
			// A pending key returns its provisional metadata as a case-insensitive dictionary, so
			// an entry stored as "Dept" can also be read as "dept".
			List<DocumentKeyProvisionalMetadata> documentKeyProvisionalMetadataAsync = await entitiesRepository.GetDocumentKeyProvisionalMetadataAsync(documentKey.Id);
			response.ProvisionalMetadata = documentKeyProvisionalMetadataAsync.ToCaseInsensitiveDictionary();
			return (Response: response, Document: null);
		}
		// HasDocument is relied on to mean DocumentId has a value; .Value throws otherwise.
		Document item = await entitiesRepository.GetRequiredDocumentAsync(documentKey.DocumentId.Value);
		response.Document = await scopedModelConverter.ToModelAsync(item);
		return (Response: response, Document: item);
	}

	[DocumentedApi]
	[HttpGet("unused")]
	public async Task<List<DocumentKeySummary>> ListUnused(string metadataName, string metadataValue)
	{
		// Name and value must be both empty or both set: name "dept" with an empty value gives
		// true != false and throws, while two empty values list keys without a filter.
		if (string.IsNullOrEmpty(metadataName) != string.IsNullOrEmpty(metadataValue))
		{
			throw new ApiException(ErrorCodesV2.ValidationFailed, "Either specify no metadata filter or specify both metadataName and metadataValue");
		}
		// Each unused key is summarized together with its own Subscription navigation property.
		return (await base.BusinessService.ListUnusedDocumentKeysAsync(metadataName, metadataValue)).ConvertAll((DocumentKey k) => modelConverter.ToSummary(k, k.Subscription));
	}
}
