using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using LinqKit;
using Melsano.Signer.Site.Entities.Predicates;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business.Repositories;

/// <summary>
/// Manages <see cref="SubscriptionContact"/> entities within a subscription, including paginated
/// listing, retrieval, creation, updating, soft-deletion, and batch operations.
///
/// Assigned a single <b>responsibility</b>: Persistence of <see cref="SubscriptionContact"/> aggregate roots.
/// </summary>
public class SubscriptionContactRepository
{
	public SubscriptionContactRepository(
		AppDbContext dbContext,
		IOptions<TotalsConfig> totalsConfig,
		RT.Comb.ICombProvider combProvider,
		ExceptionBuilder exception,
		ModelConverter modelConverter,
		ITimeService timeService,
		IOptions<AdvancedSearchConfig> advancedSearchConfig,
		IOptions<IdentifierScopeConfig> identifierScopeConfig,
		IOptions<SocialNameConfig> socialNameConfig
	)
	{
		this.dbContext = dbContext;
		this.totalsConfig = totalsConfig;
		this.combProvider = combProvider;
		exceptionBuilder = exception;
		this.modelConverter = modelConverter;
		this.timeService = timeService;
		this.advancedSearchConfig = advancedSearchConfig;
		this.identifierScopeConfig = identifierScopeConfig;
		this.socialNameConfig = socialNameConfig;
	}

	bool searchDefaultIdentifier => identifierScopeConfig.Value.IsDefaultIdentifierSearchable();
	bool searchSocialName => socialNameConfig.Value.Enabled;
	AppDbContext dbContext;
	IOptions<TotalsConfig> totalsConfig;
	RT.Comb.ICombProvider combProvider;
	ExceptionBuilder exceptionBuilder;
	ModelConverter modelConverter;
	ITimeService timeService;
	IOptions<AdvancedSearchConfig> advancedSearchConfig;
	IOptions<IdentifierScopeConfig> identifierScopeConfig;
	IOptions<SocialNameConfig> socialNameConfig;

	/// <summary>
	/// Filtering on the subscription as well as the id makes a contact from another subscription
	/// come back as not found. The entity is tracked, so callers' edits are saved by their own
	/// SaveChanges.
	/// </summary>
	async Task<SubscriptionContact> selectAsync(Guid subscriptionId, Guid contactId)
	{
		return await dbContext.SubscriptionContacts
			.FirstOrDefaultAsync(c => c.Id == contactId && c.SubscriptionId == subscriptionId)
			?? throw exceptionBuilder.Api(
				ErrorCodes.OrganizationContactNotFound, new { ContactId = contactId }
			);
	}

	/// <summary>
	/// Retrieves a contact by its identifier, regardless of subscription.
	/// </summary>
	/// <param name="id">Organization contact id.</param>
	/// <param name="includeDeleted">If true, returns even deleted ones.</param>
	public async Task<SubscriptionContact> SelectByIdAsync(Guid id, bool includeDeleted = false)
	{
		IQueryable<SubscriptionContact> query = dbContext.SubscriptionContacts.AsQueryable();

		if (includeDeleted)
		{
			// IgnoreQueryFilters drops every global query filter on this set, not only one that
			// hides deleted rows.
			query = query.IgnoreQueryFilters();
		}

		SubscriptionContact? contact = await query
			.FirstOrDefaultAsync(sc => sc.Id == id);

		return contact ?? throw exceptionBuilder.Api(
			ErrorCodes.OrganizationContactNotFound, new { ContactId = id }
		);
	}



	/// <summary>
	/// Retrieves a paginated and filtered list of contacts belonging to the given subscription.
	/// </summary>
	/// <param name="subscriptionId">The subscription ID to filter contacts by.</param>
	/// <param name="searchParams">
	/// Contains pagination and filtering parameters:
	/// <see cref="PaginatedSearchParams"/> extended with application-specific filters.
	/// The implementation must respect <c>Offset</c>, <c>Limit</c>, <c>Q</c> (search term), and <c>Order</c>,
	/// ensuring <c>Limit</c> does not exceed the maximum of 100.
	/// </param>
	/// <returns>
	/// A <see cref="PaginatedSearchResponse{ContactModel}"/> containing the list of contacts for the requested page
	/// and the total count of matching contacts. <c>Items</c> may be empty if no contacts match.
	/// <c>TotalCount</c> is used by the client to calculate the total number of pages.
	/// </returns>
	public async Task<PaginatedSearchResponse<ContactModel>> SelectPaginatedContactsAsync(
		Guid subscriptionId,
		PaginatedSearchParams searchParams
	)
	{
		IQueryable<SubscriptionContact> query = dbContext.SubscriptionContacts
			.Where(sc => sc.SubscriptionId == subscriptionId)
			.OrderBy(sc => sc.Name, searchParams.Order)
			.WithSearchTerm(
				searchParams.Q,
				useDefaultIdentifier: searchDefaultIdentifier
			);

		// Caps the page size, e.g. a Limit of 500 becomes 100. Smaller values pass through
		// unchanged, and Offset is not capped.
		int limit = Math.Min(searchParams.Limit, 100);

		var contacts = await query
			.Skip(searchParams.Offset)
			.Take(limit)
			.AsNoTracking()
			.ToListAsync();

		List<ContactModel> items = contacts.ConvertAll(modelConverter.ToModel);

		// Counts on the unpaged query, so the total covers every match and not just this page. The
		// page's item count and the configured threshold also go in.
		int totalCount = await query.TresholdCountAsync(
			totalsConfig.Value.HideOrganizationContactTotalsThreshold,
			searchParams,
			items.Count,
			totalsConfig.Value.HideOrganizationContactPaginationTotals);

		return new PaginatedSearchResponse<ContactModel>(items, totalCount);
	}


	/// <summary>
	/// Retrieves a contact within a subscription context.
	/// </summary>
	public async Task<ContactModel> GetContactAsync(
		Guid subscriptionId,
		Guid contactId)
	{
		ContactModel contact = await dbContext.SubscriptionContacts
			.Where(sc => sc.Id == contactId && sc.SubscriptionId == subscriptionId)
			.Select(sc => modelConverter.ToModel(sc))
			.AsNoTracking()
			.FirstOrDefaultAsync()
			?? throw exceptionBuilder.Api(
				ErrorCodes.OrganizationContactNotFound, new { ContactId = contactId });

		return contact;
	}

	/// <summary>
	/// Creates a new contact in the given subscription from the provided request.
	/// The entity is added to <c>SubscriptionContacts</c> but not persisted; persistence is the
	/// responsibility of the caller.
	/// </summary>
	/// <param name="subscriptionId">The subscription to which the contact belongs.</param>
	/// <param name="request">The create request containing contact details.</param>
	/// <returns>The newly created <see cref="SubscriptionContact"/> with its generated identifier.</returns>
	public SubscriptionContact CreateContact(Guid subscriptionId, CreateContactRequest request)
	{
		SubscriptionContact contact = buildContact(subscriptionId, request);
		dbContext.SubscriptionContacts.Add(contact);

		return contact;
	}

	/// <summary>
	/// Updates an existing contact's editable fields from the provided update request.
	/// Verifies the contact belongs to the given subscription; throws if not found.
	/// Persistence is the caller's responsibility.
	/// </summary>
	/// <param name="subscriptionId">The subscription the contact must belong to.</param>
	/// <param name="contactId">The <see cref="SubscriptionContact"/> identifier to update.</param>
	/// <param name="request">The update request containing the new field values.</param>
	/// <returns>The updated tracked <see cref="SubscriptionContact"/> entity.</returns>
	public async Task<SubscriptionContact> UpdateContactAsync(
		Guid subscriptionId,
		Guid contactId,
		UpdateContactRequest request)
	{
		SubscriptionContact contact = await selectAsync(subscriptionId, contactId);

		contact.Name				= request.Name;
		contact.EmailAddress		= request.EmailAddress;
		contact.Identifier			= request.Identifier;
		contact.IdentifierType		= request.IdentifierType;
		contact.Description			= request.Description;
		// Recomputed with Description so searches on the normalized column stay in step with the
		// stored text.
		contact.DescriptionNormalized = request.Description.NormalizeForSearch();
		contact.Phone				= request.Phone;
		// Changes are only made on the tracked entity. Nothing is written until the caller saves.
		contact.UpdateDate			= timeService.GetDateNow();

		return contact;
	}

	/// <summary>
	/// Soft-deletes a contact by setting its IsDeleted flag to true.
	/// Verifies the contact belongs to the given subscription; throws if not found.
	/// </summary>
	/// <param name="subscriptionId">The subscription the contact must belong to.</param>
	/// <param name="contactId">The <see cref="SubscriptionContact"/> identifier to delete.</param>
	public async Task<SubscriptionContact> DeleteContactAsync(Guid subscriptionId, Guid contactId)
	{
		SubscriptionContact contact = await selectAsync(subscriptionId, contactId);

		// The row is kept. Only the flag and update date change, and the caller must save.
		contact.IsDeleted = true;
		contact.UpdateDate = timeService.GetDateNow();

		return contact;
	}


	/// <summary>
	/// Creates multiple contacts in the given subscription from the provided requests.
	/// All contacts are added to <c>SubscriptionContacts</c> but not persisted; persistence is the
	/// responsibility of the caller.
	/// </summary>
	/// <param name="subscriptionId">The subscription to which the contacts belong.</param>
	/// <param name="requests">The create requests containing contact details.</param>
	/// <returns>A list of all newly created <see cref="SubscriptionContact"/> instances.</returns>
	public async Task<List<SubscriptionContact>> CreateBatchAsync(
		Guid subscriptionId,
		List<CreateContactRequest> requests)
	{
		// Each request gets its own new id, so duplicate requests produce separate contacts. An
		// empty list adds nothing.
		List<SubscriptionContact> contacts = requests.ConvertAll(r => buildContact(subscriptionId, r));

		// AddRangeAsync only starts tracking. Nothing is written until the caller saves.
		await dbContext.SubscriptionContacts.AddRangeAsync(contacts);

		return contacts;
	}

	/// <summary>
	/// combProvider.Create() gives time-ordered COMB GUIDs, so new ids sort roughly by creation
	/// time.
	/// </summary>
	SubscriptionContact buildContact(Guid subscriptionId, CreateContactRequest request)
	{
		return new SubscriptionContact
		{
			Id					= combProvider.Create(),
			SubscriptionId		= subscriptionId,
			Name				= request.Name,
			EmailAddress		= request.EmailAddress,
			Identifier			= request.Identifier,
			IdentifierType		= request.IdentifierType,
			Phone				= request.Phone,
			Description			= request.Description,
			DescriptionNormalized = request.Description.NormalizeForSearch(),
			CreationDate		= timeService.GetDateNow(),
			UpdateDate			= timeService.GetDateNow()
		};
	}

	/// <summary>
	/// Soft-deletes multiple contacts by setting their IsDeleted flag to true.
	/// Only contacts that exist within the given subscription are affected.
	/// </summary>
	/// <param name="subscriptionId">The subscription the contacts must belong to.</param>
	/// <param name="contactIds">The list of contact IDs to soft-delete.</param>
	/// <returns>The list of contact IDs that were actually soft-deleted.</returns>
	public async Task<List<Guid>> DeleteBatchAsync(
		Guid subscriptionId,
		List<Guid> contactIds)
	{
		DateTime now = timeService.GetUtcNow();

		// Selects the ids first so the result lists only contacts that really changed. Unknown
		// ids, ids from other subscriptions and already-deleted contacts are left out, and
		// duplicate ids collapse to one.
		List<Guid> deletedIds = await dbContext.SubscriptionContacts
			.Where(c =>
				contactIds.Contains(c.Id)
				&& c.SubscriptionId == subscriptionId
				&& c.IsDeleted == false
			)
			.Select(c => c.Id)
			.ToListAsync();

		// With no matching ids, the bulk update round trip is skipped.
		if (deletedIds.Count > 0)
		{
			// ExecuteUpdateAsync writes straight to the database without SaveChanges. Entities
			// already tracked in this context keep their old values.
			await dbContext.SubscriptionContacts
				.Where(c => deletedIds.Contains(c.Id))
				.ExecuteUpdateAsync(s => s
					.SetProperty(c => c.IsDeleted, true)
					.SetProperty(c => c.UpdateDateUtc, now)
				);
		}

		return deletedIds;
	}

	/// <summary>
	/// The participants a search offers: the subscription's users, its contacts and any other user (as asked),
	/// one row per e-mail (else identifier), from the best origin (organization user, then outside user, then contact).
	/// </summary>
	public IQueryable<ParticipantSearchItem> QueryDeduplicatedParticipants(Guid subscriptionId, string? q, bool includeContacts, bool includeExternalUsers)
	{
		var participants = querySubscriptionUserParticipants(subscriptionId, q);
		if (includeContacts)
			participants = participants.Concat(queryContactParticipants(subscriptionId, q));
		if (includeExternalUsers)
			participants = participants.Concat(queryExternalParticipants(q));

		var rank = SubscriptionContactPredicates.OriginPriorityRankExpr;
		return participants
			.AsExpandable()
			.GroupBy(SubscriptionContactPredicates.DeduplicationKeyExpr)
			.Select(g => g.OrderBy(p => rank.Invoke(p)).First());
	}

	// Active (non-locked) users that hold a role in the subscription or own it.
	IQueryable<ParticipantSearchItem> querySubscriptionUserParticipants(Guid subscriptionId, string? q)
	{
		// A user qualifies by holding at least one role in the subscription, or by owning it even
		// without a role. Locked users are always excluded.
		return dbContext.Users
			.Where(
				u =>
					!u.IsLocked &&
					(
						u.AppSubscriptions.Any(sa => sa.SubscriptionId == subscriptionId && sa.RoleFlags != 0) ||
						dbContext.Subscriptions.Any(s => s.Id == subscriptionId && s.OwnerId.HasValue && s.OwnerId!.Value == u.Id)
					)
			)
			.WithSearchTerm(
					q,
					useDefaultIdentifier: searchDefaultIdentifier,
					useSocialName: searchSocialName
				)
			.Select(u => new ParticipantSearchItem
			{
				Name                   = u.Name,
				SocialName             = searchSocialName ? u.SocialName : null,
				EmailAddress           = u.EmailAddress,
				Identifier             = u.Identifier,
				IdentifierTypeCode     = null,
				NotificationLanguageCode = u.NotificationLanguageCode,
				Phone                  = u.Phone,
				Description            = null,
				Origin                 = ContactOrigin.Subscription,
				SourceId               = u.Id
			});
	}

	// Subscription-scoped contacts.
	IQueryable<ParticipantSearchItem> queryContactParticipants(Guid subscriptionId, string? q)
	{
		// Contacts are searched without the social-name option, and their SocialName and
		// NotificationLanguageCode are always null.
		return dbContext.SubscriptionContacts
			.Where(sc => sc.SubscriptionId == subscriptionId)
			.WithSearchTerm(
					q,
					useDefaultIdentifier: searchDefaultIdentifier
				)
			.Select(sc => new ParticipantSearchItem
			{
				Name                   = sc.Name,
				SocialName             = null,
				EmailAddress           = sc.EmailAddress,
				Identifier             = sc.Identifier,
				IdentifierTypeCode     = sc.IdentifierTypeCode,
				NotificationLanguageCode = null,
				Phone                  = sc.Phone,
				Description            = sc.Description,
				Origin                 = ContactOrigin.Contact,
				SourceId               = sc.Id
			});
	}

	// All non-locked users, regardless of subscription.
	IQueryable<ParticipantSearchItem> queryExternalParticipants(string? q)
	{
		// Unlike the subscription query, this one is not scoped to any subscription. Every
		// unlocked user can match, tagged as ContactOrigin.Global.
		return dbContext.Users
			.Where(u => !u.IsLocked)
			.WithSearchTerm(
					q,
					useDefaultIdentifier: searchDefaultIdentifier,
					useSocialName: searchSocialName
				)
			.Select(u => new ParticipantSearchItem
			{
				Name                   = u.Name,
				SocialName             = searchSocialName ? u.SocialName : null,
				EmailAddress           = u.EmailAddress,
				Identifier             = u.Identifier,
				IdentifierTypeCode     = null,
				NotificationLanguageCode = u.NotificationLanguageCode,
				Phone                  = u.Phone,
				Description            = null,
				Origin                 = ContactOrigin.Global,
				SourceId               = u.Id
			});
	}

}
