/*
 * Manages suspect records: it lists them with optional filters and paging, creates and updates
 * them from register requests, loads one by id and opens its stored face image. Create and update
 * copy an uploaded face file from the uploads blob folder into the suspect face folder under a new
 * blob id. They then record an event through the entities repository with the caller's user agent
 * and save the DbContext. GetFaceBiometrics reads from the same folder and blob id that create and
 * update write.
 */
using Microsoft.EntityFrameworkCore;

using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Suspects;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Site.Business;

public interface ISuspectService
{
    Task<PaginatedSearchResponse<SuspectSummary>> ListAsync(PaginatedSearchParams searchParams, bool topOnly = false);
    Task<Suspect> CreateAsync(SuspectRegisterRequest request);
    Task<Suspect> SelectRequiredAsync(Guid id);
    Task<(Stream stream, string blobId, string mimeType)> GetFaceBiometrics(Suspect entry);
    Task UpdatedAsync(Suspect entry, SuspectRegisterRequest request);

    Task<PaginatedSearchResponse<SuspectSummary>> ListByOrderAsync(Order order, SuspectListByOrderPaginatedSearchParams searchParams);
}

public class SuspectService : ISuspectService
{
    readonly AppDbContext dbContext;
    readonly ModelConverter mc;
    readonly IBlobStorage blobStorage;
    readonly EntitiesRepository entitiesRepository;
    readonly RequestContext requestContext;
    /// <summary>
    /// Supplies the CreationDate stamped on new suspects.
    /// </summary>
    readonly Abstractions.ITimeProvider timeProvider;

    public SuspectService(
        AppDbContext dbContext,
        ModelConverter mc,
        IBlobStorage blobStorage,
        EntitiesRepository entitiesRepository,
        RequestContext requestContext,
        Abstractions.ITimeProvider timeProvider)
    {
        this.dbContext = dbContext;
        this.mc = mc;
        this.blobStorage = blobStorage;
        this.entitiesRepository = entitiesRepository;
        this.requestContext = requestContext;
        this.timeProvider = timeProvider;
    }

    public async Task<PaginatedSearchResponse<SuspectSummary>> ListByOrderAsync(Order order, SuspectListByOrderPaginatedSearchParams searchParams)
    {
        // The inner join through OrderSuspects keeps only suspects linked to the given order, so a
        // suspect with no link row for it never appears.
        var query = from suspect in dbContext.Suspects
                    join orderSuspect in dbContext.OrderSuspects
                    on suspect.Id equals orderSuspect.SuspectId
                    where orderSuspect.OrderId == order.Id
                    select suspect;

        if (!string.IsNullOrEmpty(searchParams.Q))
        {
            // Q matches any part of the id's text form, so "3fa8" finds every suspect whose GUID
            // string contains it; a null or empty Q skips this filter.
            query = query.Where(blt => blt.Id.ToString().Contains(searchParams.Q));
        }

        // The count runs on the filtered query before Skip and Take, so it covers all matches:
        // with 25 matches, Offset 20 and Limit 10, the page holds 5 items and count is 25.
        var count = await query.CountAsync();
        var data = await query.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();
        // The conversion to summaries runs in memory on the loaded page, and Select defers it
        // until the response enumerates items.
        var items = data.Select(blt => mc.ToSummary(blt));
        return new PaginatedSearchResponse<SuspectSummary>(items, count);
    }


    public async Task<PaginatedSearchResponse<SuspectSummary>> ListAsync(PaginatedSearchParams searchParams, bool topOnly = false)
    {
        var query = dbContext.Suspects.AsQueryable();

        if (!string.IsNullOrEmpty(searchParams.Q))
        {
            query = query.Where(blt => blt.Id.ToString().Contains(searchParams.Q));
        }

        // Combined with the Q filter as an AND, so topOnly narrows the text matches to IsTop
        // suspects.
        if (topOnly)
        {
            query = query.Where(blt => blt.IsTop);
        }

        var count = await query.CountAsync();
        var data = await query.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();
        var items = data.Select(blt => mc.ToSummary(blt));
        return new PaginatedSearchResponse<SuspectSummary>(items, count);
    }

    public async Task<Suspect> CreateAsync(SuspectRegisterRequest request)
    {
      
        // A face image is required on create, while UpdatedAsync accepts a request without one.
        if(request.FaceBiometrics == null)
        {
            throw new ApiException(ErrorCodes.ValidationError, "The FaceBiometrics is required");
        }
        var entry = new Suspect
        {
            Id = Guid.NewGuid(),
            CreationDate = timeProvider.Now,
            IsTop = request.IsTop,
            SkinColor = request.SkinColor,
            Gender = request.Gender,
            ApparentAgeRange = request.ApparentAgeRange,
            HairType = request.HairType,
            EyeColor = request.EyeColor,
            HairColor = request.HairColor,
            DisabilityType = request.DisabilityType,
            BodySignal = request.BodySignal,
            FaceBiometricsBlobId = Guid.NewGuid(),
            FaceBiometricsMimeType = request.FaceBiometrics.ContentType!
        };

        // The upload is copied into the suspect folder before the row is added and saved.
        var stream = await blobStorage.GetAsync(BlobStorageFolders.Uploads.ToString(), request.FaceBiometrics.Id.ToString());
        await blobStorage.PutAsync(BlobStorageFolders.SuspectFaceBiometrics.ToString(), entry.FaceBiometricsBlobId.ToString(), stream);

    

        entitiesRepository.AddEvent(requestContext.GetUserAgent(), EventTypes.SuspectCreated, entry);

        dbContext.Suspects.Add(entry);
        await dbContext.SaveChangesAsync();

        return entry;
    }

    /// <summary>
    /// Every descriptive field is overwritten from the request, so a field left unset in the
    /// request replaces the stored value.
    /// </summary>
    public async Task UpdatedAsync(Suspect entry, SuspectRegisterRequest request)
    {
        entry.IsTop = request.IsTop;
        entry.SkinColor = request.SkinColor;
        entry.Gender = request.Gender;
        entry.ApparentAgeRange = request.ApparentAgeRange;
        entry.HairType = request.HairType;
        entry.EyeColor = request.EyeColor;
        entry.HairColor = request.HairColor;
        entry.DisabilityType = request.DisabilityType;
        entry.BodySignal = request.BodySignal;

        if (request.FaceBiometrics != null)
        {
            // A changed face gets a new blob id rather than reusing the old key, and the entry
            // then points at the new copy.
            entry.FaceBiometricsBlobId = Guid.NewGuid();
            entry.FaceBiometricsMimeType = request.FaceBiometrics.ContentType!;

            var stream = await blobStorage.GetAsync(BlobStorageFolders.Uploads.ToString(), request.FaceBiometrics.Id.ToString());
            await blobStorage.PutAsync(BlobStorageFolders.SuspectFaceBiometrics.ToString(), entry.FaceBiometricsBlobId.ToString(), stream);
        }

        entitiesRepository.AddEvent(requestContext.GetUserAgent(), EventTypes.SuspectUpdated, entry);

        await dbContext.SaveChangesAsync();
    }

    public async Task<Suspect> SelectRequiredAsync(Guid id)
    {
        var entry = await dbContext.Suspects.Where(ble => ble.Id == id).FirstOrDefaultAsync();
        // A missing id becomes an ApiException with RecordNotFound instead of a null result.
        return entry ?? throw new ApiException(ErrorCodes.RecordNotFound, "Suspect not found");
    }

    public async Task<(Stream stream, string blobId, string mimeType)> GetFaceBiometrics(Suspect entry)
    {
        // The opened stream is handed to the caller, who owns it and must dispose it.
        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.SuspectFaceBiometrics.ToString(), entry.FaceBiometricsBlobId.ToString());
        return (stream, entry.FaceBiometricsBlobId.ToString(), entry.FaceBiometricsMimeType);
    }

}
