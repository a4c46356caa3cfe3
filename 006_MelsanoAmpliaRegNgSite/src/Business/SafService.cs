/*
 * Searches stored SAF occurrences, reads their archived response blobs and records the searches
 * against an order. A search runs in three steps: ValidationGetQuery builds the base ordered and
 * filtered query, GetQuery adds the filters that apply only to the generic feature search, and the
 * two paginated list methods run the query and then call saveEventAsync. saveEventAsync writes an
 * order event, and on the validation path it also stores a JSON snapshot of the search in blob
 * storage and keeps its id on the order. The single-occurrence methods read an occurrence's stored
 * response blob to return its model, photos or attachments.
 */
using Melsano.Spa.Engine;
using System.Linq;
using Melsano.AmpliaRegNg.Api.Saf;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.Spa.Api;
using Melsano.SafClient;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.IO;
using Melsano.AmpliaRegNg.Site.Services.ReportGeneration;
using Melsano.Commons.BlobStorage;
using Newtonsoft.Json;
using System.Text;
using System.ServiceModel;
using Melsano.Spa.Engine.Entities;
using Melsano.AmpliaRegNg.Api;
using Melsano.Abstractions;

namespace Melsano.AmpliaRegNg.Site.Business;

/// <summary>
/// Business layer for SAF occurrences
/// </summary>
public class SafService : ISafService
{
    readonly AppDbContext dbContext;
    readonly ModelConverter mc;
    readonly IBlobStorage blobStorage;
    readonly EntitiesRepository entitiesRepository;
    /// <summary>
    /// Gives the acting agent recorded on every event here, and the user whose identifier and name
    /// go into the query snapshot blob.
    /// </summary>
    readonly RequestContext requestContext;
    /// <summary>
    /// Source of the photo feature type. GetResponseAsync requires it, and GetFaceBiometricsAsync
    /// uses its code to pick photo attachments.
    /// </summary>
    readonly SafCache safCache;
    readonly SafReportGenerator reportGenerator;
    /// <summary>
    /// Every timestamp written here comes from this provider: the search dates in both snapshot
    /// blobs and the order's UpdateDate.
    /// </summary>
    readonly ITimeProvider timeProvider;

    /// <summary>
    ///     Constructor with parameters.
    /// </summary>
    public SafService(
        AppDbContext dbContext,
        ModelConverter mc,
        IBlobStorage blobStorage,
        EntitiesRepository entitiesRepository,
        RequestContext requestContext,
        SafCache safCache,
        SafReportGenerator reportGenerator,
        ITimeProvider timeProvider)
    {
        this.dbContext = dbContext;
        this.mc = mc;
        this.blobStorage = blobStorage;
        this.entitiesRepository = entitiesRepository;
        this.requestContext = requestContext;
        this.safCache = safCache;
        this.reportGenerator = reportGenerator;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// Gets the SAF occurrences query for the provided search params and order.
    /// </summary>
    public IQueryable<SafOccurrence> ValidationGetQuery(ValidationSafListPaginatedSearchParams searchParams, Order order)
    {
        // Rows are sorted in three levels, all in the direction from searchParams.Order. Rows with
        // and without a date are grouped first by the 0/1 key, then sorted by date, then by
        // number.
        IQueryable<SafOccurrence> query = dbContext.SafOccurrences
            .Include(so => so.Features)
            .ThenInclude(f => f.Feature)
            .ThenInclude(f => f.Type)
            .OrderBy(so => so.Date.HasValue ? 1 : 0, searchParams.Order) // order by whether a date is present
            .ThenBy(so => so.Date, searchParams.Order) // order by date
            .ThenBy(so => so.Number, searchParams.Order) // order by number
            .AsQueryable();

        // An unknown search type throws NotImplementedException. GetQuery and saveEventAsync
        // switch on the same three values, so a new type has to be added to all three switches.
        switch (searchParams.Type)
        {
            case SafSearchTypes.Test:

                // Only occurrences flagged Top are returned; UpdateTopAsync is what sets that
                // flag.
                query = query
                    .Where(so => so.Top);
                break;
            case SafSearchTypes.GenericSearchByFeature:

                // A null Features list adds no filter, and neither does an empty list, so every
                // occurrence is returned in both cases.
                if (searchParams.Features != null)
                {
                    foreach (Guid feature in searchParams.Features)
                    {
                        // Each feature adds its own Where, so the filters combine with AND: an
                        // occurrence must carry every requested feature id. For example, features
                        // {A, B} match an occurrence with A, B and C, but not one with only A. The
                        // foreach variable is a fresh variable on each pass, so each lambda
                        // captures its own id.
                        query = query
                            .Where(so => so.Features.Select(f => f.FeatureId).Contains(feature));
                    }
                }

                break;
            case SafSearchTypes.SearchByOrderData:

                if (order is BrazilOrder brazilOrder)
                {
                    // An occurrence matches if any one of the four holder checks succeeds. Each
                    // check first requires the occurrence's own field to be non-empty, so blank
                    // stored values never match a holder. The identification check is the only one
                    // that needs two fields: the normalized, alphanumeric-only identification and
                    // its federative unit must both be equal.
                    query = query.Where(so =>
                        (!String.IsNullOrEmpty(so.EmailAddress) && brazilOrder.Holder.NormalizedEmailAddress == so.EmailAddress)
                        || (!String.IsNullOrEmpty(so.Phone) && brazilOrder.Holder.Phone == so.Phone)
                        || (!String.IsNullOrEmpty(so.Cpf) && brazilOrder.Holder.Identifier == so.Cpf)
                        || (!String.IsNullOrEmpty(so.Identification) && brazilOrder.TypedHolder.Identification.DbNormalize().RemoveNonAlphanumerics() == so.Identification && !String.IsNullOrEmpty(so.IdentificationFederativeUnit) && brazilOrder.TypedHolder.IdentificationFederativeUnit == so.IdentificationFederativeUnit)
                    );
                }
                else
                {
                    // A search by order data works only for BrazilOrder; any other order type
                    // fails here before a query is built.
                    throw new NotSupportedException();
                }

                break;
            default:
                throw new NotImplementedException();
        }

        return query;
    }

    /// <summary>
    /// Gets the SAF occurrences query for the provided search params and order.
    /// </summary>
    public IQueryable<SafOccurrence> GetQuery(SafListPaginatedSearchParams searchParams, Order order)
    {
        // SafListPaginatedSearchParams is passed as the validation parameter type, so the base
        // ordering and type filters from ValidationGetQuery always come first.
        IQueryable<SafOccurrence> query = this.ValidationGetQuery(searchParams, order);
        switch (searchParams.Type)
        {
            case SafSearchTypes.GenericSearchByFeature:
                // By default, occurrences with a null or zero photo count are left out. Setting
                // AllowPhotoless keeps them.
                if (!searchParams.AllowPhotoless)
                {
                    query = query.Where(so => so.PhotoCount.HasValue && so.PhotoCount > 0);
                }

                if (!String.IsNullOrEmpty(searchParams.Number))
                {
                    // This is a prefix match: "12" matches "123" and "1299" but not "312".
                    query = query.Where(so => so.Number.StartsWith(searchParams.Number));
                }

                if (searchParams.PendingSync.HasValue)
                {
                    query = query.Where(so => so.PendingSync == searchParams.PendingSync.Value);
                }

                if (searchParams.PendingProcess.HasValue)
                {
                    query = query.Where(so => so.PendingProcess == searchParams.PendingProcess.Value);
                }

                if (searchParams.StartDate.HasValue)
                {
                    // The start date is inclusive and the end date below is exclusive, so
                    // StartDate 1st and EndDate 2nd gives exactly one day. Once either bound is
                    // set, occurrences with no date fail the comparison and are dropped.
                    query = query.Where(t => t.Date >= searchParams.StartDate.Value);
                }

                if (searchParams.EndDate.HasValue)
                {
                    query = query.Where(t => t.Date < searchParams.EndDate.Value);
                }
                break;
            // The test search and the order-data search add no filters beyond those from
            // ValidationGetQuery.
            case SafSearchTypes.Test:
            case SafSearchTypes.SearchByOrderData:
                break;
            default:
                throw new NotImplementedException();
        }

        return query;
    }

    /// <summary>
    /// Paginate SAF occurrences.
    /// </summary>
    public async Task<PaginatedSearchResponse<SafOccurrenceSummary>> ValidationListPaginatedAsync(ValidationSafListPaginatedSearchParams searchParams,
        Order order)
    {
        IQueryable<SafOccurrence> query = this.ValidationGetQuery(searchParams, order);
        // The query is passed to GetAsync together with the search params and mc.ToSummary, which
        // converts each entity into a summary.
        PaginatedSearchResponse<SafOccurrenceSummary> result = await query.GetAsync(searchParams, mc.ToSummary);
        // Passing true makes saveEventAsync also store the search snapshot blob on the order and
        // update the order's UpdateDate.
        await this.saveEventAsync(result, searchParams, order, true);
        return result;
    }

    /// <summary>
    /// Paginate SAF occurrences.
    /// </summary>
    public async Task<PaginatedSearchResponse<SafOccurrenceSummary>> ListPaginatedAsync(SafListPaginatedSearchParams searchParams,
        Order order)
    {
        IQueryable<SafOccurrence> query = this.GetQuery(searchParams, order);
        PaginatedSearchResponse<SafOccurrenceSummary> result = await query.GetAsync(searchParams, mc.ToSummary);
        // Passing false records only the event, without snapshot blobs or an UpdateDate change.
        await this.saveEventAsync(result, searchParams, order, false);
        return result;
    }

    /// <summary>
    /// ListPaginatedAsync's SafListPaginatedSearchParams is accepted here through the validation
    /// parameter type.
    /// </summary>
    private async Task saveEventAsync(
        PaginatedSearchResponse<SafOccurrenceSummary> result,
        ValidationSafListPaginatedSearchParams searchParams,
        Order order,
        bool saveOrderReport = false)
    {
        int totalCount = result.TotalCount;
        IEnumerable<SafOccurrenceSummary> models = result.Items;

        // maxIndex is the 1-based position of the last row shown. For example, Offset 20, Limit 10
        // and TotalCount 25 give 30, which is capped to 25, producing "21-25 de 25".
        int maxIndex = searchParams.Offset + searchParams.Limit;

        if (totalCount < maxIndex)
        {
            maxIndex = totalCount;
        }


        // When nothing matched, the description uses fixed text instead of a range.
        string details = totalCount == 0
            ? $"0 de 0. Nenhum batimento"
            : $"{searchParams.Offset + 1}-{maxIndex} de {totalCount}";

        EventData? eventData = null;
        EventTypes eventType;
        switch (searchParams.Type)
        {
            case SafSearchTypes.Test:
                eventType = EventTypes.SafTest;
                break;
            case SafSearchTypes.GenericSearchByFeature:
                if (saveOrderReport)
                {
                    // The null-forgiving Features operator assumes that a validation feature
                    // search always carries a feature list. The returned blob id is kept on the
                    // order so the stored query can be found later.
                    order.SafSearchByQueryStorageId = await this.CreateAndStoreSafSearchByQueryBlobAsync(order, searchParams.Features!, totalCount, requestContext.GetUserAgent());
                }
                eventType = EventTypes.SafSearch;
                // Only the feature search attaches structured event data, which holds the
                // requested feature ids. The other types log text only.
                eventData = new EventData { SafQuery = new SafQueryData { Features = searchParams.Features } };
                break;
            case SafSearchTypes.SearchByOrderData:
                if (saveOrderReport)
                {
                    // Stores a snapshot of the holder data that was searched, and keeps the blob
                    // id on the order.
                    order.SafSearchByOrderDataStorageId = await this.CreateAndStoreSafSearchByOrderDataBlobAsync(order, totalCount);
                }
                eventType = EventTypes.SafSearchByOrderData;
                break;
            default:
                throw new NotImplementedException();
        }

        // Adding occurrence numbers to event description
        if (models.Any())
        {
            // The numbers of the occurrences on the current page are appended, separated by
            // commas.
            string occurrenceNumbers = string.Join(',', models.Select(m => m.Number));
            details += ". Batimentos: " + occurrenceNumbers;
            // The description is capped at 1024 characters: a longer one keeps its first 1021
            // characters plus "...", which is exactly 1024.
            if (details.Length > 1024)
            {
                details = details.Substring(0, 1021);
                details += "...";
            }
        }

        if (saveOrderReport && searchParams.Type != SafSearchTypes.Test)
        {
            // Test searches never touch UpdateDate. The other validation searches mark the order
            // as changed at the time the provider gives.
            order.UpdateDate = timeProvider.Now;
        }

        if (order != null)
        {
            // The event is tied to the order and the current agent. This is the method's only
            // SaveChangesAsync call, so the blob ids and UpdateDate assigned above are written, if
            // at all, here.
            entitiesRepository.AddEvent(requestContext.Agent, eventType, order, details, eventData);
            await dbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Create the SAF search blob for the provided order.
    /// </summary>
    public async Task<Guid> CreateAndStoreSafSearchByOrderDataBlobAsync(Order order, int matches)
    {
        // The holder's CPF, name, email and organization data are copied from the order, together
        // with the authority name and match count, so the snapshot keeps what was searched at this
        // moment.
        SafSearchByOrderData data = new SafSearchByOrderData
        {
            Cpf = order.Holder.Identifier,
            Name = order.Holder.Name,
            EmailAddress = order.Holder.EmailAddress,
            Cnpj = order.Holder.OrganizationIdentifier,
            OrganizationName = order.Holder.OrganizationName,
            SearchDate = this.timeProvider.Now,
            AuthorityName = order.RegistrationAuthority.Name,
            Matches = matches
        };

        // A new GUID serves as the blob name in the order-data folder. The caller must save it,
        // since nothing else links the blob to the order.
        Guid blobId = Guid.NewGuid();
        // The snapshot is serialized to JSON and encoded with Constants.DefaultBlobEncoding before
        // upload.
        await this.blobStorage.PutAsync(
            BlobStorageFolders.SafSearchByOrderData.ToString(),
            blobId.ToString(),
            Constants.DefaultBlobEncoding.GetBytes(JsonConvert.SerializeObject(data)));

        return blobId;
    }

    /// <summary>
    /// Create the SAF search blob for the provided order.
    /// </summary>
    public async Task<Guid> CreateAndStoreSafSearchByQueryBlobAsync(Order order, List<Guid> features, int matches, User user)
    {
        // Records the searched features, the order's suspect flag and the identifier and name of
        // the agent who searched, along with the authority and the match count.
        SafSearchByQuery data = new SafSearchByQuery
        {
            Features = features,
            SearchDate = this.timeProvider.Now,
            AuthorityName = order.RegistrationAuthority.Name,
            Matches = matches,
            Suspect = order.Suspected,
            AgentIdentifier = user.Identifier,
            AgentName = user.Name,
        };

        Guid blobId = Guid.NewGuid();
        await this.blobStorage.PutAsync(
            BlobStorageFolders.SafSearchByQuery.ToString(),
            blobId.ToString(),
            Constants.DefaultBlobEncoding.GetBytes(JsonConvert.SerializeObject(data)));

        return blobId;
    }


    /// <summary>
    /// Returns an entity from database by id, throwing if not found.
    /// </summary>
    public async Task<SafOccurrence> GetRequiredAsync(Guid id)
    {
        // A missing id becomes an ApiException with a specific error code, never a null result.
        SafOccurrence? occurrence = await dbContext.SafOccurrences.Where(so => so.Id == id).FirstOrDefaultAsync();
        return occurrence ?? throw new ApiException(ErrorCodes.SafServiceOccurrenceNotFound, $"SAF occurrence not found");
    }

    /// <summary>
    /// Returns the occurrence photo. This method needs the SAF occurrence blob to be present.
    /// </summary>
    /// <param name="occurrence">SAF occurrence entity</param>
    /// <param name="index">Photo index (zero-based)</param>
    /// <returns>Occurrence photo</returns>
    public async Task<(byte[] Content, string FileName, string ContentType)> GetFaceBiometricsAsync(SafOccurrence occurrence, int index = 0)
    {
        TRespostaSincronizaOcorrencia response = await this.GetResponseAsync(occurrence);

        // Only attachments whose type equals the cached photo feature type's code count as photos.
        // A response without an occurrence or attachments gives null, which ends in the exception
        // below.
        IEnumerable<TAnexo>? photos = response.ocorrencia?.anexos?
            .Where(a => a.tipo == safCache.GetPhotoFeatureType()?.Code);

        // The index counts photos only, not all attachments. For example, with attachments
        // [document, photo, photo], index 1 returns the third attachment. A negative or too-large
        // index gives null.
        TAnexo? biometry = photos?.ElementAtOrDefault(index);

        if (biometry is null)
        {
            throw new ApiException(ErrorCodes.SafServiceOccurrenceDoesntHaveAttachmentWithIndex,
                $"SAF occurrence ({occurrence.Id}) does not have photo with index {index}");
        }

        // The file name is the occurrence id and the content type is always image/jpeg; neither is
        // read from the attachment.
        return (biometry.conteudo, occurrence.Id.ToString(), "image/jpeg");
    }

    /// <summary>
    /// Returns the occurrence attachment. This method needs the SAF occurrence blob to be present.
    /// </summary>
    /// <param name="occurrence">SAF occurrence entity</param>
    /// <param name="index">Attachment index (zero-based)</param>
    /// <returns>Occurrence attachment</returns>
    public async Task<(byte[] Content, string FileName, string ContentType)> GetAttachmentAsync(SafOccurrence occurrence, int index)
    {
        TRespostaSincronizaOcorrencia response = await this.GetResponseAsync(occurrence);

        // Unlike the photo lookup, this index counts every attachment, whatever its type.
        TAnexo? attachment = response.ocorrencia?.anexos?.ElementAtOrDefault(index);

        if (attachment is null)
        {
            throw new ApiException(ErrorCodes.SafServiceOccurrenceDoesntHaveAttachmentWithIndex,
                $"SAF occurrence ({occurrence.Id}) does not have attachment with index {index}");
        }

        // The name and content type come from the attachment itself.
        return (attachment.conteudo, attachment.nome, attachment.GetContentType());
    }

    /// <summary>
    /// Returns the SAF occurrence response from SAF web service.
    /// </summary>
    /// <param name="occurrence">SAF occurrence entity</param>
    /// <returns>SAF occurrence response from SAF web service</returns>
    /// <exception cref="ApiException">Thrown when the occurrence blob or the photo feature type is missing.</exception>
    public async Task<TRespostaSincronizaOcorrencia> GetResponseAsync(SafOccurrence occurrence)
    {
        // Checks run in this order: first a blob id is required, then the photo feature type, and
        // only then is storage read. This means attachment reads fail too when the cache has no
        // photo type.
        if (!occurrence.BlobId.HasValue)
        {
            throw new ApiException(ErrorCodes.SafServiceBlobNotFound, $"Unable to find blob for SAF occurrence ({occurrence.Id})");
        }

        if (safCache.GetPhotoFeatureType() is null)
        {
            throw new ApiException(ErrorCodes.SafServicePhotoFeatureTypeNotFound, $"Unable to find photo feature type in SAF cache");
        }

        // The response is read from the SAF occurrence folder under the occurrence's BlobId,
        // decoded as UTF-8 and deserialized from JSON.
        byte[] content = await this.blobStorage.GetAsync(BlobStorageFolders.SafOccurence.ToString(), occurrence.BlobId.Value.ToString());
        string contentString = Encoding.UTF8.GetString(content);
        return JsonConvert.DeserializeObject<TRespostaSincronizaOcorrencia>(contentString)!;
    }

    /// <summary>
    /// Returns the occurrence model. This method needs the SAF occurrence blob to be present.
    /// </summary>
    /// <param name="occurrence">SAF occurrence entity</param>
    /// <returns>Occurrence UiModel</returns>
    public async Task<SafOccurrenceModel> GetModelAsync(SafOccurrence occurrence)
    {
        // An occurrence without a blob still produces a model, built with a null response instead
        // of an exception.
        if (!occurrence.BlobId.HasValue)
        {
            return this.mc.ToModel(occurrence, null);
        }

        // GetResponseAsync can still throw here if the photo feature type is missing from the
        // cache.
        TRespostaSincronizaOcorrencia? respostaSincronizaOcorrencia = await this.GetResponseAsync(occurrence);

        return this.mc.ToModel(occurrence, respostaSincronizaOcorrencia);
    }

    /// <summary>
    /// Update the field 'Top' of the provided occurrence.
    /// </summary>
    /// <param name="occurrence">SAF occurrence</param>
    /// <param name="request">Request parameters</param>
    public async Task UpdateTopAsync(SafOccurrence occurrence, SafUpdateTopRequest request)
    {
        occurrence.Top = request.Top;
        // The event text says whether the occurrence was marked or unmarked as principal. The flag
        // change and the event are saved together in the single SaveChangesAsync below.
        this.entitiesRepository.AddEvent(this.requestContext.Agent, EventTypes.SafOccurrenceMarkingMarked, occurrence, request.Top ? "Marcado como principal" : "Desmarcado como principal");
        await this.dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Generate report for SAF occurrences by order data.
    /// </summary>
    public async Task GenerateReportByOrderDataAsync(Stream outStream, Order order)
    {
        // The whole report is produced by the report generator and written to outStream for the
        // given order.
        await this.reportGenerator.GenerateSearchByOrderDataReportAsync(outStream, order);
    }

    /// <summary>
    /// Generate report for SAF occurrences by query.
    /// </summary>
    public async Task GenerateReportByQueryAsync(Stream outStream, Order order)
    {
        // Like the order-data report, this one is produced entirely by the generator.
        await this.reportGenerator.GenerateSearchByQueryReportAsync(outStream, order);
    }


}
