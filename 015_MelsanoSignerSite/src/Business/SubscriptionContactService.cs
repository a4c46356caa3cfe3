/*
 * Manages a subscription's contacts: listing, participant search, and creating, updating and
 * deleting contacts one at a time or in batches. Each write method validates the description and
 * normalizes the identifier where it has a request, calls the repository, records an event through
 * businessService, and then calls SaveChangesAsync once. Participant search counts and pages a
 * deduplicated query from the repository. It then decodes each page item's type codes and attaches
 * an identifier list. That list comes from the Identifiers table when multiple identifiers per
 * user are enabled, and otherwise from the item's own Identifier field.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;

public class SubscriptionContactService(
    SubscriptionContactRepository subscriptionContactRepository,
    BusinessService businessService,
    ModelConverter modelConverter,
    AppDbContext dbContext,
    BlobStorage blobStorage,
    ExceptionBuilder exceptionBuilder,
    IOptions<IdentifierScopeConfig> identifierScopeOptions,
    IdentifierHandlerProvider identifierHandlerProvider)
{
    /// <summary>
    /// Character limit checked by validateDescriptionLength: a description of 500 characters passes
    /// and one of 501 throws TooLong.
    /// </summary>
    private const int MaxNormalizedDescriptionLength = 500;

    public async Task<PaginatedSearchResponse<ContactModel>> SelectPaginatedContactsAsync(Guid subscriptionId, PaginatedSearchParams searchParams)
    {
        return await subscriptionContactRepository.SelectPaginatedContactsAsync(subscriptionId, searchParams);
    }

    public async Task<PaginatedSearchResponse<ParticipantSearchItem>> SearchParticipantsAsync(Guid subscriptionId, AdvancedSearchParameters searchParams)
    {
        var deduplicatedQuery = subscriptionContactRepository.QueryDeduplicatedParticipants(
            subscriptionId,
            searchParams.Q,
            searchParams.IncludeContacts,
            searchParams.IncludeExternalUsers
        );

        // The count runs on the unpaged query, so totalCount reports every match rather than only
        // the returned page.
        var totalCount = await deduplicatedQuery.CountAsync();

        // Email address and identifier act as tie-breakers after name, keeping the order stable
        // across Skip/Take pages when names repeat.
        var pagedParticipants = await deduplicatedQuery
            .OrderBy(p => p.Name)
            .ThenBy(p => p.EmailAddress)
            .ThenBy(p => p.Identifier)
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .AsNoTracking()
            .ToListAsync();

        // Runs after paging, so the identifier lookups cover only the items on this page.
        await populateIdentifiersAsync(pagedParticipants);

        return new PaginatedSearchResponse<ParticipantSearchItem>(pagedParticipants, totalCount);
    }

    public async Task<ContactModel> GetContactAsync(Guid subscriptionId, Guid contactId)
    {
        return await subscriptionContactRepository.GetContactAsync(subscriptionId, contactId);
    }

    public async Task<ContactModel> CreateContactAsync(Guid subscriptionId, CreateContactRequest request)
    {
        // The length check comes before normalization, so it applies to the description as
        // submitted; normalizeIdentifier rewrites request.Identifier in place before the
        // repository reads it.
        validateDescriptionLength(request.Description);
        normalizeIdentifier(request);

        var subscriptionContact = subscriptionContactRepository.CreateContact(subscriptionId, request);

        businessService.AddEvent(EventTypes.ContactCreate, subscriptionContact);

        await dbContext.SaveChangesAsync();

        return modelConverter.ToModel(subscriptionContact);
    }

    public async Task<ContactModel> UpdateContactAsync(Guid subscriptionId, Guid contactId, UpdateContactRequest request)
    {
        validateDescriptionLength(request.Description);
        normalizeIdentifier(request);

        // The repository returns the updated entity, which is used both for the event and for the
        // returned model.
        var subscriptionContact = await subscriptionContactRepository.UpdateContactAsync(subscriptionId, contactId, request);

        businessService.AddEvent(EventTypes.ContactEdit, subscriptionContact);

        await dbContext.SaveChangesAsync();

        return modelConverter.ToModel(subscriptionContact);
    }

    public async Task DeleteContactAsync(Guid subscriptionId, Guid contactId)
    {
        // The repository returns the deleted contact so that the event can reference it.
        var deletedContact = await subscriptionContactRepository.DeleteContactAsync(subscriptionId, contactId);

        businessService.AddEvent(EventTypes.ContactDelete, deletedContact);

        await dbContext.SaveChangesAsync();
    }

    public async Task<List<ContactModel>> CreateBatchAsync(Guid subscriptionId, BatchCreateContactsRequest request)
    {
        // Catches numeric values cast into the enum that match no defined member. The default
        // branch below handles defined members that have no case.
        if (!Enum.IsDefined(typeof(BatchCreateContactsType), request.Type))
        {
            throw exceptionBuilder.Api(ErrorCodes.InvalidReservedValue, new { request.Type });
        }

        List<CreateContactRequest> requests;
        switch (request.Type)
        {
            case BatchCreateContactsType.CsvFile:
                // A CSV batch needs an upload id; null and empty are both rejected.
                if (string.IsNullOrEmpty(request.UploadId))
                {
                    throw exceptionBuilder.Api(ErrorCodes.MissingOrEmpty, new { request.UploadId });
                }

                try
                {
                    // await using disposes the blob stream when the try block ends, after parsing
                    // has finished.
                    await using var uploadedFile = await blobStorage.OpenReadAsync(BlobStorageFolders.Uploads, request.UploadId);

                    requests = CsvUtilities.ParseContactsCsv(uploadedFile, exceptionBuilder, identifierScopeOptions.Value);
                    // Every row is validated before any row is normalized or stored, so a single
                    // description that is too long rejects the whole batch.
                    requests.ForEach(r => validateDescriptionLength(r.Description));
                    requests.ForEach(normalizeIdentifier);
                }
                catch (BlobNotFoundException)
                {
                    // A missing blob is reported with the same MissingOrEmpty error as an empty
                    // upload id.
                    throw exceptionBuilder.Api(ErrorCodes.MissingOrEmpty, new { request.UploadId });
                }

                break;

            case BatchCreateContactsType.JsonList:
                // Null Contacts throws RequiredProperty; an empty list passes through to the
                // repository.
                requests = request.Contacts ?? throw exceptionBuilder.Api(ErrorCodes.RequiredProperty, new { Property = "Contacts" });
                requests.ForEach(r => validateDescriptionLength(r.Description));
                requests.ForEach(normalizeIdentifier);
                break;

            default:
                throw exceptionBuilder.Api(ErrorCodes.InvalidReservedValue, new { request.Type });
        }

        // One ContactCreate event is added for each created contact, and all of them are followed
        // by a single save.
        var contacts = await subscriptionContactRepository.CreateBatchAsync(subscriptionId, requests);

        contacts.ForEach(c =>
            businessService.AddEvent(EventTypes.ContactCreate, c));

        await dbContext.SaveChangesAsync();

        return contacts.ConvertAll(modelConverter.ToModel);
    }

    private async Task populateIdentifiersAsync(IList<ParticipantSearchItem> items)
    {
        // Used for items that have no identifier type code.
        var defaultType = identifierScopeOptions.Value.GetDefaultIdentifierType();

        foreach (var item in items)
        {
            // Stored codes are decoded into enums; a null language code leaves
            // NotificationLanguage null.
            item.IdentifierType = item.IdentifierTypeCode != null
                ? EnumEncoding.GetValue<IdentifierTypes>(item.IdentifierTypeCode)
                : defaultType;

            item.NotificationLanguage = item.NotificationLanguageCode != null
                ? EnumEncoding.GetValue<NotificationLanguage>(item.NotificationLanguageCode)
                : null;
        }

        // A lazy sequence that is enumerated again by Any and by the Select below; it covers both
        // User and ExternalUser origins.
        var userItems = items.Where(i => i.Origin is ContactOrigin.User or ContactOrigin.ExternalUser);

        var userIdentifiersBySourceId = new Dictionary<Guid, List<UserIdentifierModel>>();

        if (userItems.Any())
        {
            // When enabled, all live identifiers for the distinct user ids are loaded in one
            // query; otherwise each user's single Identifier field is wrapped in a one-element
            // list.
            if (identifierScopeOptions.Value.EnableMultipleIdentifiersPerUser)
            {
                var userIds = userItems.Select(i => i.SourceId).Distinct().ToList();
                userIdentifiersBySourceId = await fetchUserIdentifiersAsync(userIds);
            }
            else
            {
                userIdentifiersBySourceId = fillUserIdentifiersFromLegacyIdentifier(defaultType, userItems);
            }
        }

        var externalItems = items.Where(i => i.Origin == ContactOrigin.Contact);

        // Contact items get a one-element list built from their own Identifier, which replaces any
        // existing entry with the same SourceId. An empty identifier adds no entry.
        foreach (var item in externalItems)
        {
            if (!string.IsNullOrEmpty(item.Identifier))
            {
                userIdentifiersBySourceId[item.SourceId] =
                [
                    new UserIdentifierModel
                    {
                        Value = item.Identifier,
                        Type = item.IdentifierType ?? defaultType,
                        IsGrant = false,
                    }
                ];
            }
        }

        // An item with no entry gets an empty list, so Identifiers is never left null.
        foreach (var item in items)
        {
            item.Identifiers = userIdentifiersBySourceId.TryGetValue(item.SourceId, out var identifiers)
                ? identifiers
                : [];
        }
    }

    /// <summary>
    /// Items with a null or empty Identifier get no key. A later item with the same SourceId
    /// replaces the earlier one.
    /// </summary>
    private static Dictionary<Guid, List<UserIdentifierModel>> fillUserIdentifiersFromLegacyIdentifier(IdentifierTypes defaultType, IEnumerable<ParticipantSearchItem> userItems)
    {
        var userIdentifiersBySourceId = new Dictionary<Guid, List<UserIdentifierModel>>();

        foreach (var item in userItems)
        {
            if (!string.IsNullOrEmpty(item.Identifier))
            {
                userIdentifiersBySourceId[item.SourceId] =
                [
                    new UserIdentifierModel
                    {
                        Value = item.Identifier,
                        Type = item.IdentifierType ?? defaultType,
                        IsGrant = false,
                    }
                ];
            }
        }

        return userIdentifiersBySourceId;
    }

    private async Task<Dictionary<Guid, List<UserIdentifierModel>>> fetchUserIdentifiersAsync(List<Guid> userIds)
    {
        var userIdentifiers = new Dictionary<Guid, List<UserIdentifierModel>>();

        // Identifiers that have a DeleteDateUtc are skipped, and only four columns are projected.
        var identifiers = await dbContext.Identifiers
            .Where(i => userIds.Contains(i.UserId) && !i.DeleteDateUtc.HasValue)
            .Select(i => new { i.UserId, i.Id, i.Value, i.TypeCode })
            .ToListAsync();

        foreach (var identifier in identifiers)
        {
            // Groups rows by UserId; a user with no live identifiers gets no key and later
            // receives an empty list.
            if (!userIdentifiers.TryGetValue(identifier.UserId, out var list))
            {
                list = [];
                userIdentifiers[identifier.UserId] = list;
            }

            list.Add(new UserIdentifierModel
            {
                Id = identifier.Id,
                Value = identifier.Value,
                Type = EnumEncoding.GetValue<IdentifierTypes>(identifier.TypeCode),
                IsGrant = false,
            });
        }

        return userIdentifiers;
    }

    /// <summary>
    /// Null or whitespace-only identifiers are left as they are. Otherwise the handler selected by
    /// IdentifierType rewrites the value.
    /// </summary>
    private void normalizeIdentifier(ContactRequestBase request)
    {
        if (!string.IsNullOrWhiteSpace(request.Identifier))
        {
            request.Identifier = identifierHandlerProvider.GetHandlerOfType(request.IdentifierType).NormalizeIdentifier(request.Identifier);
        }
    }

    private void validateDescriptionLength(string? description)
    {
        // A null or empty description is accepted without any length check.
        if (string.IsNullOrEmpty(description))
        {
            return;
        }

        if (description.Length > MaxNormalizedDescriptionLength)
        {
            throw exceptionBuilder.Api(ErrorCodes.TooLong, new { MaxLength = MaxNormalizedDescriptionLength, Length = description.Length });
        }
    }

    public async Task DeleteBatchAsync(Guid subscriptionId, List<Guid> contactIds)
    {
        // Events are raised only for ids the repository reports as deleted, so ids that were not
        // found produce no event. Because only ids come back, AddEntityEvent is called with the
        // entity type and a subscription specifier.
        var deletedIds = await subscriptionContactRepository.DeleteBatchAsync(subscriptionId, contactIds);

        deletedIds.ForEach(contactId =>
            businessService.AddEntityEvent(EventTypes.ContactDelete, EntityTypes.Contact, contactId, new SubscriptionSpecifier(subscriptionId)));

        await dbContext.SaveChangesAsync();
    }
}
