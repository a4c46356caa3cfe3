/*
 * Specializes the engine's entity repository for the site's context and adds the site's queries.
 * Most members either expose a DbSet as a query root or load one entity together with the related
 * rows its callers read. Get* methods return null when nothing matches, and GetRequired* methods
 * wrap them and throw an ApiException with a specific error code. Events record the calling agent
 * and, inside a request, the client's remote address and port. New ids come from the injected COMB
 * provider.
 */
#nullable disable

using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Event = Melsano.Spa.Engine.Entities.Event<Melsano.TelreTo.Site.Entities.Subscription, Melsano.TelreTo.Site.Entities.Agent, Melsano.TelreTo.Site.Entities.SubscriptionAccess, Melsano.TelreTo.Api.EventTypes, Melsano.TelreTo.Api.EntityTypes, Melsano.TelreTo.Api.Roles, Melsano.TelreTo.Api.RootRoles>;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// Closes the engine repository over the site's context and adds the site's queries (written from
/// the members its callers use).
/// </summary>
public class EntitiesRepository : EngineEntitiesRepository<AppDbContext,
	Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
	AuthorizationData, RootAuthorizationData, EventTypes, EntityTypes, Roles, RootRoles>, IEntitiesRepository
{
	private readonly IHttpContextAccessor httpContextAccessor;
	private readonly ICombProvider combProvider;

	/// <summary>
	/// The base class takes the context and the parent configuration. The HTTP context accessor
	/// serves AddEvent, and the COMB provider serves CreateId.
	/// </summary>
	public EntitiesRepository(AppDbContext dbContext, IOptions<ParentConfig> parentConfig, IHttpContextAccessor httpContextAccessor, ICombProvider combProvider)
		: base(dbContext, parentConfig)
	{
		this.httpContextAccessor = httpContextAccessor;
		this.combProvider = combProvider;
	}

	/// <summary>
	/// Exposes the base Context through the interface's type.
	/// </summary>
	IAppDbContext IEntitiesRepository.Context => Context;

	/// <summary>
	/// These properties expose DbSets as query roots with no filter applied.
	/// </summary>
	public IQueryable<Transaction> Transactions => DbContext.Transactions;
	public IQueryable<TimestampTier> TimestampTiers => DbContext.TimestampTiers;
	public IQueryable<TimestampProvider> TimestampProviders => DbContext.TimestampProviders;
	public IQueryable<TimestampRequest> TimestampRequests => DbContext.TimestampRequests;
	public IQueryable<TimestampProviderCall> TimestampProviderCalls => DbContext.TimestampProviderCalls;
	/// <summary>
	/// Every SubCA query, including GetSubCAAsync, loads the certificate.
	/// </summary>
	public IQueryable<SubCA> SubCAs => DbContext.SubCAs.Include(s => s.Certificate);
	public IQueryable<EventNotification> EventNotifications => DbContext.EventNotifications;
	public IQueryable<Document> Documents => DbContext.Documents;
	public IQueryable<DocumentKey> DocumentKeys => DbContext.DocumentKeys;
	public IQueryable<SignatureSession> SignatureSessions => DbContext.SignatureSessions;
	public IQueryable<WebhookNotification> WebhookNotifications => DbContext.WebhookNotifications;
	public IQueryable<FileValidationEvent> FileValidationLog => DbContext.FileValidationLog;
	public IQueryable<SecurityContextItem> SecurityContextItems => DbContext.SecurityContextItems;

	/// <summary>
	/// Security contexts including the deleted ones.
	/// </summary>
	public IQueryable<SecurityContext> AllSecurityContexts => DbContext.SecurityContexts;

	/// <summary>
	/// Security contexts not deleted.
	/// </summary>
	public IQueryable<SecurityContext> SecurityContexts => DbContext.SecurityContexts.Where(c => c.DateDeletedUtc == null);

	/// <summary>
	/// COMB ids embed a timestamp, so new rows insert in near-ascending order.
	/// </summary>
	public Guid CreateId() => combProvider.Create();

	public Event AddEvent(Agent agent, EventTypes type, EntityTypes entityType, Guid entityId, SubscriptionSpecifier subscription, string details = null)
	{
		// Null outside an HTTP request, in which case the address and port are recorded as null.
		var httpContext = httpContextAccessor.HttpContext;
		var ev = Event.Create(agent, type, entityType, entityId, subscription, details,
			httpContext?.Connection.RemoteIpAddress?.ToString(), httpContext?.Connection.RemotePort);
		// The event goes through the base AddEntity, and the caller gets it back.
		AddEntity(ev);
		return ev;
	}

	/// <summary>
	/// Records an event on one of the entities that carry their own id and subscription.
	/// </summary>
	public Event AddEvent<T>(Agent agent, EventTypes type, T entity, string details = null) => entity switch
	{
		SecurityContext c => AddEvent(agent, type, EntityTypes.SecurityContext, c.Id, c.SubscriptionSpecifier, details),
		BioEnrollmentBatch b => AddEvent(agent, type, EntityTypes.BioEnrollmentBatch, b.Id, new SubscriptionSpecifier(b.SubscriptionId), details),
		_ => throw new NotSupportedException($"Events on {typeof(T).Name} are not supported"),
	};

	public async Task<SecurityContext> GetSecurityContextAsync(Guid id, bool requireSubscription = false, bool tracking = true)
	{
		// Built on SecurityContexts, so deleted contexts are never returned. With tracking false
		// the entity is not tracked, and the context does not save changes made to it.
		var query = tracking ? SecurityContexts : SecurityContexts.AsNoTracking();
		if (requireSubscription)
		{
			// Excludes contexts whose SubscriptionId is null.
			query = query.Where(c => c.SubscriptionId != null);
		}
		return await query.FirstOrDefaultAsync(c => c.Id == id);
	}

	/// <summary>
	/// Throws ApiException with SecurityContextNotFound whenever the lookup gives null, including
	/// for a deleted context or, when requireSubscription is set, one without a subscription.
	/// </summary>
	public async Task<SecurityContext> GetRequiredSecurityContextAsync(Guid id, bool requireSubscription = false, bool tracking = true)
		=> await GetSecurityContextAsync(id, requireSubscription, tracking) ?? throw new ApiException(ErrorCodesV2.SecurityContextNotFound, $"Security context not found: {id}");

	public Task<List<SecurityContextItem>> GetSecurityContextItemsAsync(Guid securityContextId, SecurityContextItemTypes? type = null)
	{
		var query = DbContext.SecurityContextItems.Include(i => i.Certificate).Where(i => i.SecurityContextId == securityContextId);
		if (type != null)
		{
			// The code is computed before the query because the column holds the encoded type; the
			// expression then compares against a plain string.
			var code = EnumEncoding.GetCode(type.Value);
			query = query.Where(i => i.TypeCode == code);
		}
		return query.ToListAsync();
	}

	public Task<List<Signature>> GetSignatureSessionSignaturesAsync(Guid sessionId, DocumentStatus? status = null)
	{
		// Loads each signature's document and that document's key.
		var query = DbContext.Signatures.Include(s => s.Document).ThenInclude(d => d.Key).Where(s => s.SessionId == sessionId);
		if (status != null)
		{
			var code = EnumEncoding.GetCode(status.Value);
			query = query.Where(s => s.StatusCode == code);
		}
		return query.ToListAsync();
	}

	/// <summary>
	/// Loads each signature's certificate.
	/// </summary>
	public Task<List<Signature>> GetDocumentSignaturesAsync(Guid documentId)
		=> DbContext.Signatures.Include(s => s.Certificate).Where(s => s.DocumentId == documentId).ToListAsync();

	/// <summary>
	/// Loads the session with the security context and certificate its callers read.
	/// </summary>
	public Task<SignatureSession> GetSignatureSessionAsync(Guid id)
		=> DbContext.SignatureSessions.Include(s => s.SecurityContext).Include(s => s.Certificate).FirstOrDefaultAsync(s => s.Id == id);

	/// <summary>
	/// Goes through GetSignatureSessionAsync, so the security context and certificate are loaded
	/// too.
	/// </summary>
	public async Task<SignatureSession> GetRequiredSignatureSessionAsync(Guid id)
		=> await GetSignatureSessionAsync(id) ?? throw new ApiException(ErrorCodesV2.SignatureSessionNotFound, $"Signature session not found: {id}");

	/// <summary>
	/// The session's first signature (ids are sequential COMB guids), with its document.
	/// </summary>
	public Task<Signature> GetSignatureSessionFirstSignatureAsync(Guid sessionId)
		=> DbContext.Signatures.Include(s => s.Document).Where(s => s.SessionId == sessionId).OrderBy(s => s.Id).FirstOrDefaultAsync();

	public Task<WebhookNotification> GetWebhookNotificationAsync(Guid id) => DbContext.WebhookNotifications.FirstOrDefaultAsync(n => n.Id == id);

	public Task<Signature> GetSignatureAsync(Guid id) => DbContext.Signatures.Include(s => s.Document).FirstOrDefaultAsync(s => s.Id == id);

	public async Task<Signature> GetRequiredSignatureAsync(Guid id)
		=> await GetSignatureAsync(id) ?? throw new ApiException(ErrorCodesV2.SignatureNotFound, $"Signature not found: {id}");

	/// <summary>
	/// The id is an int here, and a missing pendency gets the generic EntityNotFound code.
	/// </summary>
	public async Task<SignaturePendency> GetRequiredSignaturePendencyAsync(int id)
		=> await DbContext.SignaturePendencies.FirstOrDefaultAsync(p => p.Id == id) ?? throw new ApiException(ErrorCodesV2.EntityNotFound, $"Signature pendency not found: {id}");

	/// <summary>
	/// The document with its key (the document models show the key).
	/// </summary>
	public Task<Document> GetDocumentAsync(Guid id) => DbContext.Documents.Include(d => d.Key).FirstOrDefaultAsync(d => d.Id == id);

	/// <summary>
	/// Goes through GetDocumentAsync, so the key is loaded too.
	/// </summary>
	public async Task<Document> GetRequiredDocumentAsync(Guid id)
		=> await GetDocumentAsync(id) ?? throw new ApiException(ErrorCodesV2.DocumentNotFound, $"Document not found: {id}");

	/// <summary>
	/// Finds the document a (parsed) document key points to; null if the key or its document is not found.
	/// </summary>
	public async Task<Document> FindDocumentByKeyAsync(string parsedKey)
	{
		// First lookup: the key, matched by its exact value.
		var key = await FindDocumentKeyAsync(parsedKey);
		// Second lookup: the document. A key without a DocumentId gives null without a second
		// query.
		return key?.DocumentId == null ? null : await GetDocumentAsync(key.DocumentId.Value);
	}

	/// <summary>
	/// Finds a document by the digest of its marked file or of one of its signed files.
	/// </summary>
	public async Task<Document> FindDocumentByDigestAsync(string fileDigest)
		=> await DbContext.Documents.FirstOrDefaultAsync(d => d.MarkedFileDigest == fileDigest)
			?? (await DbContext.Signatures.Include(s => s.Document).FirstOrDefaultAsync(s => s.FileDigest == fileDigest))?.Document;

	/// <summary>
	/// Matches the stored value exactly, so the key must already be in parsed form.
	/// </summary>
	public Task<DocumentKey> FindDocumentKeyAsync(string parsedKey) => DbContext.DocumentKeys.FirstOrDefaultAsync(k => k.Value == parsedKey);

	public async Task<DocumentKey> GetRequiredDocumentKeyAsync(Guid id)
		=> await DbContext.DocumentKeys.FirstOrDefaultAsync(k => k.Id == id) ?? throw new ApiException(ErrorCodesV2.DocumentKeyNotFound, $"Document key not found: {id}");

	public Task<List<DocumentMetadata>> GetDocumentMetadataAsync(Guid documentId) => DbContext.DocumentMetadata.Where(m => m.DocumentId == documentId).ToListAsync();

	public Task<List<DocumentKeyProvisionalMetadata>> GetDocumentKeyProvisionalMetadataAsync(Guid documentKeyId) => DbContext.DocumentKeyProvisionalMetadata.Where(m => m.DocumentKeyId == documentKeyId).ToListAsync();

	public Task<RemoteSignatureState> GetRemoteSignatureStateAsync(Guid id) => DbContext.RemoteSignatureStates.FirstOrDefaultAsync(s => s.Id == id);

	/// <summary>
	/// A missing state gets the generic EntityNotFound code, as pendencies and timestamp tiers do.
	/// </summary>
	public async Task<DocumentSignatureState> GetRequiredDocumentSignatureStateAsync(Guid id)
		=> await DbContext.DocumentSignatureStates.FirstOrDefaultAsync(s => s.Id == id) ?? throw new ApiException(ErrorCodesV2.EntityNotFound, $"Signature state not found: {id}");

	/// <summary>
	/// Matches the nonce exactly and gives null when no state has it.
	/// </summary>
	public Task<AuthenticationState> GetAuthenticationStateByNonceAsync(string nonce) => DbContext.AuthenticationStates.FirstOrDefaultAsync(s => s.Nonce == nonce);

	/// <summary>
	/// True if the nonce is still kept as used (see UsedNonce.KeepUntil).
	/// </summary>
	public Task<bool> CheckNonceUsedRecentlyAsync(string nonceHex) => DbContext.UsedNonces.AnyAsync(n => n.Value == nonceHex && n.KeepUntilUtc > DateTime.UtcNow);

	public Task<Certificate> GetCertificateAsync(Guid id) => DbContext.Certificates.FirstOrDefaultAsync(c => c.Id == id);

	/// <summary>
	/// Matches the SHA-256 thumbprint string exactly.
	/// </summary>
	public Task<Certificate> GetCertificateBySha256Async(string thumbprintSha256) => DbContext.Certificates.FirstOrDefaultAsync(c => c.ThumbprintSha256 == thumbprintSha256);

	/// <summary>
	/// Goes through SubCAs, so the certificate is loaded.
	/// </summary>
	public Task<SubCA> GetSubCAAsync(Guid id) => SubCAs.FirstOrDefaultAsync(s => s.Id == id);

	/// <summary>
	/// Runs the same query as GetWebhookNotificationAsync, but throws WebhookNotificationNotFound
	/// instead of returning null.
	/// </summary>
	public async Task<WebhookNotification> GetRequiredWebhookNotificationAsync(Guid id)
		=> await DbContext.WebhookNotifications.FirstOrDefaultAsync(n => n.Id == id) ?? throw new ApiException(ErrorCodesV2.WebhookNotificationNotFound, $"Webhook notification not found: {id}");

	/// <summary>
	/// Loads the request together with its provider calls.
	/// </summary>
	public Task<TimestampRequest> GetTimestampRequestByIdAsync(Guid id) => DbContext.TimestampRequests.Include(r => r.ProviderCalls).FirstOrDefaultAsync(r => r.Id == id);

	/// <summary>
	/// A provider call is identified by its request and a byte index from 0 to 255.
	/// </summary>
	public Task<TimestampProviderCall> GetTimestampProviderCallAsync(Guid requestId, byte index) => DbContext.TimestampProviderCalls.FirstOrDefaultAsync(c => c.RequestId == requestId && c.Index == index);

	/// <summary>
	/// A missing tier gets the generic EntityNotFound code.
	/// </summary>
	public async Task<TimestampTier> GetRequiredTimestampTierByIdAsync(Guid id)
		=> await DbContext.TimestampTiers.FirstOrDefaultAsync(t => t.Id == id) ?? throw new ApiException(ErrorCodesV2.EntityNotFound, $"Timestamp tier not found: {id}");
}
