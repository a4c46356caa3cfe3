/*
 * Manages security contexts. It seeds the standard root contexts, which have no subscription, and
 * picks the context that applies to the current request. It also lists contexts visible to the
 * caller's subscription and creates, updates and soft-deletes contexts along with their
 * trusted-root items. All writes go through the shared EntitiesRepository: the private helpers
 * only stage entities, and each public write method saves once at its end, so a context, its items
 * and its audit event are committed together. Trusted roots are read from uploaded blobs and must
 * be self-signed certificates.
 */
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.SearchParams;
using Melsano.TelreTo.Site.ClientAppApi.SecurityContexts;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Serialization;

namespace Melsano.TelreTo.Site.Services;

public class SecurityContextService
{
	private readonly RequestContext requestContext;
	private readonly EntitiesRepository entitiesRepository;
	private readonly CertificatesRepository certificatesRepository;
	private readonly IOptions<AppGeneralConfig> appConfig;
	private readonly SubscriptionCache subscriptionCache;
	private readonly ModelConverter modelConverter;
	private readonly BlobStorage blobStorage;
	private readonly TrustArbitratorProvider trustArbitratorProvider;
	private readonly TimestampService timestampService;

	public SecurityContextService(
		RequestContext requestContext,
		EntitiesRepository entitiesRepository,
		CertificatesRepository certificatesRepository,
		IOptions<AppGeneralConfig> appConfig,
		SubscriptionCache subscriptionCache,
		ModelConverter modelConverter,
		BlobStorage blobStorage,
		TrustArbitratorProvider trustArbitratorProvider,
		TimestampService timestampService)
	{
		this.requestContext = requestContext;
		this.entitiesRepository = entitiesRepository;
		this.certificatesRepository = certificatesRepository;
		this.appConfig = appConfig;
		this.subscriptionCache = subscriptionCache;
		this.modelConverter = modelConverter;
		this.blobStorage = blobStorage;
		this.trustArbitratorProvider = trustArbitratorProvider;
		this.timestampService = timestampService;
	}

	/// <summary>
	/// Safe to run repeatedly: only standard contexts whose Id is not yet present as a root context
	/// are inserted, and existing rows are never modified. For example, if PkiBrazil and GovBR
	/// already exist, the other six are added.
	/// </summary>
	public async Task CreateStandardSecurityContextsAsync()
	{
		var standardContexts = new[]
		{
			new SecurityContext
			{
				Id = StandardSecurityContexts.PkiBrazil,
				Name = "PKI Brazil",
			},
			new SecurityContext
			{
				Id = StandardSecurityContexts.PkiBrazilExtended,
				Name = "PKI Brazil Extended",
			},
			new SecurityContext
			{
				Id = StandardSecurityContexts.GovBR,
				Name = "Gov.BR",
			},
			new SecurityContext
			{
				Id = StandardSecurityContexts.PkiItaly,
				Name = "PKI Italy",
			},
			new SecurityContext
			{
				Id = StandardSecurityContexts.WindowsServer,
				Name = "Windows Server",
			},
			new SecurityContext
			{
				Id = StandardSecurityContexts.MelsanoTest,
				Name = "Melsano Test PKI (for development purposes only!)",
			},
			new SecurityContext
			{
				Id = StandardSecurityContexts.PkiBrazilWithFendaVan,
				Name = "PKI Brazil with e-Notariado",
			},
			new SecurityContext
			{
				Id = StandardSecurityContexts.PkiBrazilWithGovBrAndFendaVan,
				Name = "PKI Brazil with Gov.BR and e-Notariado",
			},
		};

		// Keys the existing root contexts by Id so each standard entry can be checked against them
		// with ContainsKey.
		var existingRootContexts = await entitiesRepository.AllSecurityContexts
			.AsNoTracking()
			.Where(c => c.SubscriptionId == null)
			.ToDictionaryAsync(c => c.Id);

		// Lazily evaluated, so Any and the foreach each rerun the filter over the in-memory array;
		// they agree because existingRootContexts does not change between them.
		IEnumerable<SecurityContext> contextsToInclude = standardContexts
			.Where(c => !existingRootContexts.ContainsKey(c.Id));

		if (contextsToInclude.Any())
		{
			foreach (var context in contextsToInclude)
			{
				context.DateCreated = DateTimeOffset.Now;
				entitiesRepository.AddEntity(context);
			}

			// The database is touched only when at least one context is missing.
			await entitiesRepository.SaveChangesAsync();
		}
	}

    /// <summary>
    /// Looks up the context without requiring it to belong to the request's subscription, and turns
    /// a null result into an ApiException with SecurityContextNotFound.
    /// </summary>
    public async Task<SecurityContext> GetAsync(Guid id)
    {
        var context = await entitiesRepository.GetSecurityContextAsync(id, requireSubscription: false);
        if (context is null)
        {
	        throw new ApiException(ErrorCodesV2.SecurityContextNotFound, $"Security context not found: {id}");
        }

        return context;
    }
    
    /// <summary>
    /// Resolution order: an explicit id wins; otherwise a non-root subscription's default context,
    /// if it has one; otherwise the configured application default. Root requests and requests with
    /// no subscription go straight to the configured default.
    /// </summary>
    public async Task<SecurityContext> GetForRequestAsync(Guid? requestSecurityContextId = null)
    {
	    if (requestSecurityContextId != null)
	    {
		    return await GetAsync(requestSecurityContextId.Value);
	    }

	    // Matches only when a subscription is present and it is not root.
	    if (requestContext.RequestSubscription is { IsRoot: false })
	    {
			var subscription = await subscriptionCache.GetAsync(requestContext.RequestSubscription.Value.NormalSubscriptionId);
			if (subscription.HasDefaultSecurityContext)
			{
				// Relies on HasDefaultSecurityContext implying that DefaultSecurityContextId has a
				// value.
				return await entitiesRepository.GetRequiredSecurityContextAsync(subscription.DefaultSecurityContextId!.Value, requireSubscription: false);
			}
		}

		return await entitiesRepository.GetRequiredSecurityContextAsync(appConfig.Value.DefaultSecurityContext, requireSubscription: false);
    }

	public async Task<SubscriptionTrustArbitrator> GetTrustArbitratorForRequestAsync(Guid? requestSecurityContextId = null)
	{
		var securityContext = await GetForRequestAsync(requestSecurityContextId);
		return await trustArbitratorProvider.CreateFromSecurityContextAsync(securityContext);
	}

    /// <summary>
    /// With no subscription the query is not narrowed by subscription; a root subscription sees
    /// only root contexts; a normal subscription sees its own contexts plus the root ones.
    /// </summary>
    public async Task<PaginatedSearchResponse<SecurityContextSummary>> ListAsync(PaginatedSearchByDateParams searchParams)
    {
	    var query = entitiesRepository.SecurityContexts;
	    if (requestContext.RequestSubscription != null)
	    {
		    if (requestContext.RequestSubscription.Value.IsRoot)
		    {
				query = query.Where(c => c.SubscriptionId == null);
		    }
		    else
		    {
				query = query.Where(c => c.SubscriptionId == requestContext.RequestSubscription.Value.NormalSubscriptionId || c.SubscriptionId == null);
			}
		}
		
        // The search term is normalised with DbNormalize before the substring match on Name;
        // results are then paged by creation date and mapped to summaries.
        if (!string.IsNullOrWhiteSpace(searchParams.Q))
            query = query.Where(s => s.Name.Contains(searchParams.Q.DbNormalize()));

        return await query.ToDtoPaginatedSearchResponseByDateAsync(s => s.DateCreatedUtc, s => modelConverter.ToSummary(s), s => s.DateCreated, searchParams);
    }

    /// <summary>
    /// Requires a subscription. Names must be unique within the subscription, and the timestamp
    /// tier's access is validated while the entity is built. Trusted-root items are staged before
    /// the context itself is added, and a single save then persists the context, its items and the
    /// create event.
    /// </summary>
    public async Task<SecurityContext> CreateAsync(SecurityContextData data)
    {
	    requestContext.EnsureSubscriptionSpecified();

		if (await entitiesRepository.SecurityContexts.AnyAsync(s => s.SubscriptionId == requestContext.RequestSubscription!.Value.DbSubscriptionId && s.Name == data.Name))
            throw new SecurityContextNameTakenException();

        var securityContext = new SecurityContext
        {
	        Id = Util.NewId(),
	        SubscriptionId = requestContext.RequestSubscription!.Value.DbSubscriptionId,
            DateCreated = DateTimeOffset.Now,
            Name = data.Name,
            AdditionalStandardArbitrators = modelConverter.ToEntity(data.AdditionalStandardArbitrators),
            TimestampTierId = await getTimestampTierIdOrNullAsync(data.TimestampTierId),
	        IgnoreRevocationStatusUnknown = data.IgnoreRevocationStatusUnknown
        };

        if (data.TrustedRootsToAdd != null)
        {
	        // A new context has no items yet, so there are no existing items to check for
	        // duplicates.
	        await addTrustedRootsAsync(securityContext, data.TrustedRootsToAdd, null);
        }
        
        entitiesRepository.AddEntity(securityContext);

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.SecurityContextCreate, securityContext);
        await entitiesRepository.SaveChangesAsync();
        return securityContext;
    }

    public async Task UpdateAsync(SecurityContext securityContext, SecurityContextData data)
    {
        // Excludes the context itself, so saving it with its current name does not count as a
        // conflict.
        if (await entitiesRepository.SecurityContexts.AnyAsync(s => s.SubscriptionId == securityContext.SubscriptionId && s.Name == data.Name && s.Id != securityContext.Id))
	        throw new SecurityContextNameTakenException();
        securityContext.Name = data.Name;
        securityContext.TimestampTierId = await getTimestampTierIdOrNullAsync(data.TimestampTierId);
        securityContext.AdditionalStandardArbitrators = modelConverter.ToEntity(data.AdditionalStandardArbitrators);
        securityContext.IgnoreRevocationStatusUnknown = data.IgnoreRevocationStatusUnknown;

        // Loaded once and kept in step with the deletions below, so the duplicate check in the add
        // step sees the state after deletion; removing a root and adding it back in one call
        // therefore succeeds.
        var existingItems = await entitiesRepository.GetSecurityContextItemsAsync(securityContext.Id);

        if (data.TrustedRootsToDelete?.Any() == true)
        {
	        foreach (var trustedRootToDelete in data.TrustedRootsToDelete)
	        {
		        // Matches on the SHA-256 thumbprint. An unknown thumbprint throws before
		        // SaveChangesAsync, so deletions staged earlier in this loop are not saved by this
		        // method.
		        var itemToDelete = existingItems.FirstOrDefault(i => i.Certificate.ThumbprintSha256 == trustedRootToDelete);
		        if (itemToDelete == null)
		        {
			        throw new ApiException(ErrorCodesV2.TrustedRootToDeleteNotFound, "Trusted root to delete not found: " + trustedRootToDelete);
		        }
		        entitiesRepository.DeleteEntity(itemToDelete);
		        // Removing the item means a thumbprint listed twice fails on its second
		        // occurrence, because FirstOrDefault then returns null.
		        existingItems.Remove(itemToDelete);
	        }
        }

        if (data.TrustedRootsToAdd != null)
        {
	        await addTrustedRootsAsync(securityContext, data.TrustedRootsToAdd, existingItems);
        }

		entitiesRepository.AddEvent(requestContext.Agent, EventTypes.SecurityContextUpdate, securityContext);
		await entitiesRepository.SaveChangesAsync();
    }

    /// <summary>
    /// A null tier id passes through as null; otherwise the tier is looked up and access to it is
    /// validated before its Id is returned.
    /// </summary>
    private async Task<Guid?> getTimestampTierIdOrNullAsync(Guid? timestampTierId)
    {
	    if (timestampTierId != null)
	    {
            var tier = timestampService.GetTier(timestampTierId.Value);
            await timestampService.ValidateTimestampTierAccessAsync(tier);
            return tier.Id;
        }

        return null;
	}

    /// <summary>
    /// Uploads are fetched from the Uploads folder by upload Id and processed in order; the first
    /// one that fails stops the rest.
    /// </summary>
    private async Task addTrustedRootsAsync(SecurityContext securityContext, List<UploadModel> trustedRootsToAdd, List<SecurityContextItem>? existingItems)
	{
		foreach (var uploadModel in trustedRootsToAdd)
		{
			var certContent = await blobStorage.GetAsync(BlobStorageFolders.Uploads, uploadModel.Id);
			await addTrustedRootAsync(securityContext, certContent, existingItems);
		}
	}

	private async Task<SecurityContextItem> addTrustedRootAsync(SecurityContext securityContext, byte[] certContent, List<SecurityContextItem>? existingItems)
	{
		var cert = EngineUtil.DecodeExternalCertificate<ErrorCodesV2>(certContent);
		// Only self-signed certificates count as trusted roots.
		if (!cert.IsSelfSigned)
			throw new CertificateIsNotRootException();
		// Reuses the stored certificate entity when one exists, so duplicates are detected by
		// comparing entity Ids.
		var certEntity = await certificatesRepository.GetOrCreateEntityAsync(cert);
		if (existingItems?.Any(i => i.CertificateId == certEntity.Id) == true)
			throw new TrustedRootAlreadyAddedException();

		// The item references the context by navigation property rather than by id, so the link
		// also works when the context is new and not yet saved.
		var item = new SecurityContextItem
		{
			Id = Util.NewId(),
			SecurityContext = securityContext,
			Certificate = certEntity,
			Type = SecurityContextItemTypes.TrustedRoot
		};
		entitiesRepository.AddEntity(item);

		return item;
	}

    /// <summary>
    /// Soft delete: sets DateDeleted and records an event instead of removing the row; deleting a
    /// context that is already deleted throws InvalidOperationException.
    /// </summary>
    public async Task DeleteAsync(SecurityContext securityContext)
    {
	    if (securityContext.IsDeleted)
            throw new InvalidOperationException();
        securityContext.DateDeleted = DateTimeOffset.Now;
        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.SecurityContextDelete, securityContext);
        await entitiesRepository.SaveChangesAsync();
    }
}
