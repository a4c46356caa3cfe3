using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Subjects;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using RT.Comb;
using BioSubjectSummary = Melsano.TelreTo.Api.Bio.Subjects.BioSubjectSummary;

namespace Melsano.TelreTo.Site.Services.Bio;

public class BioSubjectsRepository
{
    private readonly AppDbContext dbContext;
    private readonly BioDataStorage dataStorage;
    private readonly ITimeProvider timeProvider;
    private readonly ICombProvider combProvider;
    private readonly ModelConverter mc;

    public BioSubjectsRepository(
        AppDbContext dbContext,
        BioDataStorage dataStorage,
        ITimeProvider timeProvider,
        ICombProvider combProvider,
        ModelConverter mc)
    {
        this.dbContext = dbContext;
        this.dataStorage = dataStorage;
        this.timeProvider = timeProvider;
        this.combProvider = combProvider;
        this.mc = mc;
    }
    /// <summary>
    /// The basic bio subjects list.
    /// </summary>
    private IQueryable<BioSubject> getBioSubjectsQuery(bool includeDeleted = false)
    {
        // Soft-deleted subjects (DateDeletedUtc set) are filtered out unless asked for; every
        // lookup built on this query inherits that rule.
        var query = includeDeleted
            ? dbContext.BioSubjects
            : dbContext.BioSubjects
                .Where(bs => bs.DateDeletedUtc == null);
        // The FaceTec subject and current identification document are always loaded eagerly, while
        // CurrentFace is not and needs LoadCurrentFaceAsync.
        return query.Include(bs => bs.FaceTecSubject)
            .Include(bs => bs.CurrentIdentificationDocument);
    }



    /// <summary>
    /// Check if a subject exists on a given subscription.
    /// </summary>
    /// <param name="identifier">The subject identifier.</param>
    public async Task<bool> CheckExistsAsync(Guid subId, string identifier)
    {
        return await this.getBioSubjectsQuery()
            .AnyAsync(be => be.SubscriptionId == subId && be.Identifier == identifier);
    }

    /// <summary>
    /// Gets the ID of a subject on a given subscription.
    /// </summary>
    /// <param name="identifier">The subject identifier.</param>
    public async Task<Guid?> GetIdBySubjectAsync(Guid subId, string identifier)
    {
        // FirstAsync throws when no live subject matches, so the Guid? result is never null; call
        // CheckExistsAsync first when absence is expected.
        return await this.getBioSubjectsQuery()
            .Where(be => be.SubscriptionId == subId && be.Identifier == identifier)
            .Select(be => be.Id)
            .FirstAsync();
    }

    /// <summary>
    /// Gets a face image database row by its ID..
    /// </summary>
    /// <param name="id">The face image ID.</param>
    public async Task<BioSubjectFaceImage?> GetFaceByIdAsync(Guid id)
    {
        return await this.dbContext.BioSubjectFaceImages
            .Include(fi => fi.Subject)
            .Where(bsfi => bsfi.Id == id)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Gets a subject by its ID.
    /// </summary>
    /// <param name="id">The subject ID.</param>
    public async Task<BioSubject?> GetByIdAsync(Guid id, bool includeDeleted = false)
    {
        var r = await this.getBioSubjectsQuery(includeDeleted)
            .Where(be => be.Id == id)
            .FirstOrDefaultAsync();

        return r;
    }

    /// <summary>
    /// Gets the face images originated from a given session.
    /// </summary>
    /// <param name="id">The origin session ID.</param>
    public async Task<List<BioSubjectFaceImage>> GetFaceImageByOriginSessionIdAsync(Guid id)
    {
        // Not filtered by subject deletion; faces of soft-deleted subjects are returned too.
        return await this.dbContext.BioSubjectFaceImages
            .Where(be => be.OriginSessionId == id)
            .ToListAsync();       
    }

    /// <summary>
    /// Gets a subject by its ID, failing if it is not found.
    /// </summary>
    /// <param name="id">The subject ID.</param>
    public async Task<BioSubject> GetRequiredByIdAsync(Guid id, bool includeDeleted = false)
    {
        var e = await this.GetByIdAsync(id, includeDeleted);
        // Wraps GetByIdAsync, so with includeDeleted false a soft-deleted subject counts as not
        // found.
        return e ?? throw new Exception($"BioSubject not found: {id}");
    }



    /// <summary>
    /// Gets a subject by its identifier on a given subscription.
    /// </summary>
    /// <param name="subjectIdentifier">The subject identifier.</param>
    public async Task<BioSubject?> GetByIdentifierAsync(Guid subId, string subjectIdentifier)
    {
        var bio = await this.getBioSubjectsQuery()
            .Where(be => be.SubscriptionId == subId && be.Identifier == subjectIdentifier)
            .FirstOrDefaultAsync();

        return bio;
    }

    /// <summary>
    /// Gets a subject by its identifier on a given subscription, failing if it is not found.
    /// </summary>
    /// <param name="subjectIdentifier">The subject identifier.</param>
    public async Task<BioSubject> GetRequiredByIdentifierAsync(Guid subId, string subjectIdentifier)
    {
        var e = await this.GetByIdentifierAsync(subId, subjectIdentifier);
        return e ?? throw new Exception($"BioSubject with identifier '{subjectIdentifier}' not found on subscription {subId}.");
    }

    /// <summary>
    /// Adds a subject to the context (yet to be saved).
    /// </summary>
    public async Task AddAsync(BioSubject bioSubject)
    {
        // Nothing is persisted until the context is saved.
        await this.dbContext.BioSubjects.AddAsync(bioSubject);
    }

    /// <summary>
    /// Load the current face of the subject.
    /// </summary>
    public async Task LoadCurrentFaceAsync(BioSubject bioSubject)
    {
        // Loads only when not already present, so repeated calls cost one query at most.
        if (bioSubject.CurrentFace == null)
        {
            await this.dbContext.Entry(bioSubject)
                .Reference(bs => bs.CurrentFace)
                .LoadAsync();
        }
    }

    public async Task<BioSubjectFaceImageAndBlob?> GetBioSubjectFaceAndBlobAsync(BioSubject bioSubject)
    {
        await this.LoadCurrentFaceAsync(bioSubject);
        // A subject with no current face yields null rather than an empty pair.
        if (bioSubject.CurrentFace == null)
        {
            return null;
        }
        var face = bioSubject.CurrentFace;
        // The blob may be null if the face row is not version 1, while the face itself is still
        // returned.
        var blob = await GetFaceImageAsync(bioSubject.CurrentFace);
        return new BioSubjectFaceImageAndBlob(face, blob);
    }
    /// <summary>
    /// Adds a face image to a subject.
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    public async Task<BioSubjectFaceImage> StoreFaceAsync(BlobModel imageBlob, BioSubject bioSubject, BioSession? originSession = null, int? selfMatchLevel = null)
    {
        // The same exception type is used for a missing subject and a subscription mismatch.
        if (bioSubject == null)
        {
            throw new InvalidOperationException();
        }

        // A face may only be linked to a session from the same subscription as the subject.
        if (originSession != null && originSession.SubscriptionId != bioSubject.SubscriptionId)
        {
            throw new InvalidOperationException();
        }

        // The Id is generated here, not by the database, because it doubles as the blob key and
        // must be known before the row is saved.
        var face = new BioSubjectFaceImage
            {
                Id = this.combProvider.Create(),
                BlobContentType = imageBlob.ContentType,
                BlobVersion = 1,
                DateCreated = this.timeProvider.Now,
                Subject = bioSubject,
                OriginSession = originSession,
                SelfMatchLevel = selfMatchLevel
            };

        // due to handling lifetime issues with entity framework contexts, we store the face
        // content in a separate object storage, instead of in the database itself, as that
        // would prevent us from using an explicit DbContext and using only the SaveChanges
        // context of the ASP.NET Core action executions
        await this.dataStorage.PutAsync(
            BlobStorageFolders.BioSubjectFaces,
            face.Id.ToString(),
            imageBlob.Content
        );

        // insert the entity into the context set (yet to be saved)
        await this.dbContext.BioSubjectFaceImages.AddAsync(face);
        return face;
    }


    /// <summary>
    /// Gets a full face image and blob from the database row.
    /// </summary>
    public async Task<BlobModel?> GetFaceImageAsync(BioSubjectFaceImage face)
    {
        // verify that the face object has all the expected properties loaded
        if (face.BlobVersion != 1)
        {
            return null;
        }

        BlobModel blob = new()
        {
            ContentType = face.BlobContentType,
            // get the blob binary content from its own object storage
            // because the current EntityFramework design presents some
            // lifetime issues that we cannot afford to resolve at this time
            Content = await this.dataStorage.GetAsync(
                BlobStorageFolders.BioSubjectFaces,
                face.Id.ToString())
        };
        return blob;
    }

    /// <summary>
    /// List a paginated subset of bioSubjects of the alive context subscription.
    /// </summary>
    /// <param name="searchParams">Search parameters.</param>
    public async Task<PaginatedSearchResponse<BioSubjectSummary>> SearchPaginatedAsync(Guid? subscriptionId, BioSubjectSearchParams searchParams)
    {

        var query = this.getBioSubjectsQuery();
        // A null subscription leaves the query unfiltered across all subscriptions.
        if(subscriptionId.HasValue)
        {
            query = query.Where(bs => bs.SubscriptionId == subscriptionId.Value);
        }

        if(!string.IsNullOrEmpty(searchParams.SubjectIdentifier))
        {
            // A prefix match, so "ab" finds "abc" as well as "ab".
            query = query.Where(bsj => bsj.Identifier.StartsWith(searchParams.SubjectIdentifier));
        }

        // Results are paged by DateCreatedUtc and mapped to summaries.
        return await query.ToDtoPaginatedSearchResponseByDateAsync(
            bsj => bsj.DateCreatedUtc,
            bsj => this.mc.ToSummary<BioSubjectSummary>(bsj),
            bsj => bsj.DateCreated,
            searchParams
        );
    }

    /// <summary>
    /// List a paginated subset of bioSubjects of the alive context subscription.
    /// </summary>
    /// <param name="request">The relevant information to perform a search.</param>
    public async Task<PaginatedSearchResponse<BioSubjectSummary>> ListPaginatedAsync(Guid? subscriptionId, ListBioSubjectsPaginatedRequest request)
    {
        // Unlike search, this query does not go through getBioSubjectsQuery, so soft-deleted
        // subjects are listed too and no navigations are loaded.
        var query = this.dbContext.BioSubjects
            .AsNoTracking();
        if(subscriptionId != null)
        {
            query = query.Where(bs => bs.SubscriptionId == subscriptionId.Value);
        }
        // Paging is by a cursor on Id; COMB Ids carry a time component, so the order roughly
        // follows creation time.
        return await query.ToDtoPaginatedListByCursorAsync(
            bs => bs.Id,
            bs => this.mc.ToSummary<BioSubjectSummary>(bs),
            bs => bs.Id,
            request
        );
    }
}
