/*
 * Stores and queries the contacts that belong to a subscription through the Entity Framework
 * context, and builds participant search queries over users and contacts. Create, update and
 * single-delete methods only add entities to the context or change tracked ones. They never call
 * SaveChanges, so the caller must save afterwards. DeleteBatchAsync is the exception: it writes
 * straight to the database with ExecuteUpdateAsync. Lookups match on both the subscription and the
 * contact id, and throw an API error with SubscriptionContactNotFound when nothing matches.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RT.Comb;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Entities;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Exceptions;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Configuration;

namespace Melsano.Signer.Site.Business.Repositories;

public class SubscriptionContactRepository
{
    private readonly AppDbContext _dbContext;
    private readonly IOptions<TotalsConfig> _totalsConfig;
    private readonly ICombProvider _combProvider;
    private readonly ExceptionBuilder _exception;
    private readonly ModelConverter _modelConverter;
    private readonly ITimeService _timeService;
    private readonly IOptions<AdvancedSearchConfig> _advancedSearchConfig;

    public SubscriptionContactRepository(AppDbContext dbContext, IOptions<TotalsConfig> totalsConfig, ICombProvider combProvider,
        ExceptionBuilder exception, ModelConverter modelConverter, ITimeService timeService, IOptions<AdvancedSearchConfig> advancedSearchConfig)
    {
        _dbContext = dbContext;
        _totalsConfig = totalsConfig;
        _combProvider = combProvider;
        _exception = exception;
        _modelConverter = modelConverter;
        _timeService = timeService;
        _advancedSearchConfig = advancedSearchConfig;
    }

    /// <summary>
    /// Both ids must match, so a contact from another subscription reads as not found instead of
    /// being returned. The entity comes back tracked, which is what lets UpdateContactAsync and
    /// DeleteContactAsync change it without re-attaching.
    /// </summary>
    private async Task<SubscriptionContact> selectAsync(Guid subscriptionId, Guid contactId)
    {
        var entity = await _dbContext.SubscriptionContacts.FirstOrDefaultAsync(c => c.Id == contactId && c.SubscriptionId == subscriptionId);

        return entity ?? throw _exception.Api(ErrorCodes.SubscriptionContactNotFound, new { ContactId = contactId });
    }

    /// <summary>
    /// Unlike selectAsync, this lookup is not limited to one subscription. IgnoreQueryFilters drops
    /// every global query filter configured for the entity type, so rows those filters would hide
    /// are returned too.
    /// </summary>
    public async Task<SubscriptionContact> SelectByIdAsync(Guid id, bool includeDeleted = false)
    {
        var query = _dbContext.SubscriptionContacts.AsQueryable();

        if (includeDeleted)
            query = query.IgnoreQueryFilters();

        var entity = await query.FirstOrDefaultAsync(sc => sc.Id == id);

        return entity ?? throw _exception.Api(ErrorCodes.SubscriptionContactNotFound, new { ContactId = id });
    }

    /// <summary>
    /// Rows are filtered by subscription, ordered by name in the requested direction, then narrowed
    /// by the search term. The same query object is reused for the total, so the count sees the
    /// filters but not Skip or Take.
    /// </summary>
    public async Task<PaginatedSearchResponse<ContactModel>> SelectPaginatedContactsAsync(Guid subscriptionId, PaginatedSearchParams searchParams)
    {
        var query = _dbContext.SubscriptionContacts
                              .Where(sc => sc.SubscriptionId == subscriptionId)
                              .OrderBy(sc => sc.Name, searchParams.Order)
                              .WithSearchTerm(searchParams.Q);
        // The page size is capped at 100. For example, Limit 500 takes 100 rows while Limit 20
        // takes 20, in both cases after skipping Offset rows.
        var take = Math.Min(searchParams.Limit, 100);

        var results = await query.Skip(searchParams.Offset)
                                 .Take(take)
                                 .AsNoTracking()
                                 .ToListAsync();

        // Conversion to models runs in memory on the loaded page, after ToListAsync.
        var items = results.ConvertAll(_modelConverter.ToModel);
        var totalCount = await query.TresholdCountAsync(_totalsConfig.Value.HideOrganizationContactTotalsThreshold, searchParams, items.Count, _totalsConfig.Value.HideOrganizationContactPaginationTotals);

        return new PaginatedSearchResponse<ContactModel>(items, totalCount);
    }

    /// <summary>
    /// The converter call sits in the final Select, so EF Core runs it on the client for the single
    /// row it finds. Nothing is tracked.
    /// </summary>
    public async Task<ContactModel> GetContactAsync(Guid subscriptionId, Guid contactId)
    {
        var contact = await _dbContext.SubscriptionContacts
                                      .Where(sc => sc.Id == contactId && sc.SubscriptionId == subscriptionId)
                                      .Select(sc => _modelConverter.ToModel(sc))
                                      .AsNoTracking()
                                      .FirstOrDefaultAsync();

        return contact ?? throw _exception.Api(ErrorCodes.SubscriptionContactNotFound, new { ContactId = contactId });
    }

    /// <summary>
    /// The contact is only added to the context and is written on the caller's next save. The
    /// returned entity already carries its generated id.
    /// </summary>
    public SubscriptionContact CreateContact(Guid subscriptionId, CreateContactRequest request)
    {
        var contact = buildContact(subscriptionId, request);

        _dbContext.SubscriptionContacts.Add(contact);

        return contact;
    }

    /// <summary>
    /// Every editable field is replaced by the request's value, not merged, so a field the request
    /// leaves empty overwrites the stored one. DescriptionNormalized is recomputed here so the
    /// search column stays in step with Description.
    /// </summary>
    public async Task<SubscriptionContact> UpdateContactAsync(Guid subscriptionId, Guid contactId, UpdateContactRequest request)
    {
        var contact = await this.selectAsync(subscriptionId, contactId);

        contact.Name = request.Name;
        contact.EmailAddress = request.EmailAddress;
        contact.Identifier = request.Identifier;
        contact.IdentifierType = request.IdentifierType;
        contact.Description = request.Description;
        contact.DescriptionNormalized = request.Description.NormalizeForSearch();
        contact.Phone = request.Phone;
        contact.UpdateDate = _timeService.GetDateNow();

        return contact;
    }

    /// <summary>
    /// Soft delete: the row stays in the table with IsDeleted set and a fresh UpdateDate. The
    /// change persists only when the caller saves.
    /// </summary>
    public async Task<SubscriptionContact> DeleteContactAsync(Guid subscriptionId, Guid contactId)
    {
        var contact = await this.selectAsync(subscriptionId, contactId);

        contact.IsDeleted = true;
        contact.UpdateDate = _timeService.GetDateNow();

        return contact;
    }

    /// <summary>
    /// Each request gets its own comb id and timestamps from buildContact. An empty list adds
    /// nothing and returns an empty list.
    /// </summary>
    public async Task<List<SubscriptionContact>> CreateBatchAsync(Guid subscriptionId, List<CreateContactRequest> requests)
    {
        var contacts = requests.ConvertAll(r => buildContact(subscriptionId, r));

        await _dbContext.SubscriptionContacts.AddRangeAsync(contacts);

        return contacts;
    }

    /// <summary>
    /// Id comes from the comb provider rather than a random Guid. CreationDate and UpdateDate come
    /// from two separate GetDateNow calls.
    /// </summary>
    private SubscriptionContact buildContact(Guid subscriptionId, CreateContactRequest request)
    {
        var contact = new SubscriptionContact()
        {
            Id = _combProvider.Create(),
            SubscriptionId = subscriptionId,
            Name = request.Name,
            EmailAddress = request.EmailAddress,
            Identifier = request.Identifier,
            IdentifierType = request.IdentifierType,
            Phone = request.Phone,
            Description = request.Description,
            DescriptionNormalized = request.Description.NormalizeForSearch(),
            CreationDate = _timeService.GetDateNow(),
            UpdateDate = _timeService.GetDateNow()
        };

        return contact;
    }

    /// <summary>
    /// This runs in two steps. The first step reads which requested ids exist in this subscription.
    /// Ids that are unknown or belong to another subscription are dropped silently, and duplicates
    /// collapse because each row appears once. For example, requesting A, B and X, where X belongs
    /// elsewhere, returns A and B only.
    /// </summary>
    public async Task<List<Guid>> DeleteBatchAsync(Guid subscriptionId, List<Guid> contactIds)
    {
        // Read once, so every row in the batch gets the same UpdateDate.
        var now = _timeService.GetDateNow();

        var deletedIds = await _dbContext.SubscriptionContacts
                                         .Where(sc => sc.SubscriptionId == subscriptionId && contactIds.Contains(sc.Id))
                                         .Select(sc => sc.Id)
                                         .ToListAsync();

        // ExecuteUpdateAsync writes to the database immediately, bypassing the change tracker and
        // SaveChanges. Any tracked instance of these contacts keeps its old IsDeleted and
        // UpdateDate values.
        await _dbContext.SubscriptionContacts
                        .Where(sc => deletedIds.Contains(sc.Id))
                        .ExecuteUpdateAsync(s => s.SetProperty(sc => sc.IsDeleted, true)
                                                  .SetProperty(sc => sc.UpdateDate, now));

        return deletedIds;
    }

    /// <summary>
    /// Keeps unlocked users who either have no link to this subscription with nonzero role flags,
    /// or are the subscription's owner. Members with roles are therefore excluded, except the
    /// owner. Results are tagged User, with SourceId set to the user id.
    /// </summary>
    private IQueryable<ParticipantSearchItem> querySubscriptionUserParticipants(Guid subscriptionId, string? q)
    {
        var query = _dbContext.Users
                              .Where(u => !u.IsLocked && // Include only users who are not locked and ...
                                          (!u.AppSubscriptions.Any(sa => sa.SubscriptionId == subscriptionId && sa.RoleFlags > 0) || // Include users who are NOT members of the current organization and ...
                                           _dbContext.Subscriptions.Any(s => s.Id == subscriptionId && s.OwnerId.HasValue && s.OwnerId == u.Id))) // Also include owning user of the current organization (Amplia/non-Amplia)
                              .WithSearchTerm(q)
                              .Select(u => new ParticipantSearchItem
                              {
                                  Name = u.Name,
                                  EmailAddress = u.EmailAddress,
                                  Identifier = u.Identifier,
                                  IdentifierTypeCode = null, // Only e-mail for now
                                  NotificationLanguageCode = u.NotificationLanguageCode,
                                  Phone = u.Phone,
                                  Description = null,
                                  Origin = ContactOrigin.User,
                                  SourceId = u.Id
                              });

        return query;
    }

    /// <summary>
    /// Projects this subscription's contacts into the same ParticipantSearchItem shape as the user
    /// queries. Origin is set to Contact and SourceId to the contact id. Contacts have no
    /// notification language, so that field is null.
    /// </summary>
    private IQueryable<ParticipantSearchItem> queryContactParticipants(Guid subscriptionId, string? q)
    {
        var query = _dbContext.SubscriptionContacts
                              .Where(sc => sc.SubscriptionId == subscriptionId)
                              .WithSearchTerm(q)
                              .Select(sc => new ParticipantSearchItem
                              {
                                  Name = sc.Name,
                                  EmailAddress = sc.EmailAddress,
                                  Identifier = sc.Identifier,
                                  IdentifierTypeCode = sc.IdentifierTypeCode,
                                  NotificationLanguageCode = null,
                                  Phone = sc.Phone,
                                  Description = sc.Description,
                                  Origin = ContactOrigin.Contact,
                                  SourceId = sc.Id
                              });

        return query;
    }

    /// <summary>
    /// Covers every unlocked user with no subscription condition at all, so members and the owner
    /// appear here as well. Results are tagged External.
    /// </summary>
    private IQueryable<ParticipantSearchItem> queryExternalParticipants(string? q)
    {
        var query = _dbContext.Users
                              .Where(u => !u.IsLocked)
                              .WithSearchTerm(q)
                              .Select(u => new ParticipantSearchItem
                              {
                                  Name = u.Name,
                                  EmailAddress = u.EmailAddress,
                                  Identifier = u.Identifier,
                                  IdentifierTypeCode = null, // Only e-mail for now
                                  NotificationLanguageCode = u.NotificationLanguageCode,
                                  Phone = u.Phone,
                                  Description = null,
                                  Origin = ContactOrigin.External,
                                  SourceId = u.Id
                              });

        return query;
    }
}
