/*
 * Gives data access and blob storage for biometric sessions: it queries sessions, connections and
 * data blobs through the shared EF Core context, loads related collections and references when
 * they are not yet loaded, and writes raw blobs and JSON result blobs to the bio data storage.
 * Methods that add or change entities only stage those changes on the context. Only
 * TryPersistServerErrorAsync calls SaveChangesAsync itself, so every other caller must save. Blob
 * bytes reach storage at once, while the matching BioSessionDataBlob row is only tracked until the
 * caller saves. The listing methods build untracked, filtered queries and pass them to one shared
 * date-paginated summary mapper.
 */
namespace Melsano.TelreTo.Site.Services.Bio;

using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.ClientAppApi.SearchParams;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using RT.Comb;
using BioSessionSummary = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioSessionSummary;

/// <summary>
/// Holds no state of its own besides injected services, so its behaviour depends on the lifetime of
/// the shared AppDbContext and RequestContext.
/// </summary>
public class BioSessionsRepository
{
    private readonly AppDbContext _dbContext;
    private readonly BioDataStorage _bioDataStorage;
    private readonly ModelConverter _mc;
    private readonly ICombProvider _combProvider;
    private readonly ILogger<BioSessionsRepository> _logger;
    private readonly Melsano.Abstractions.ITimeProvider _timeProvider;
    private readonly ISystemInfoProvider _systemInfoProvider;
    private readonly RequestContext _requestContext;

    public BioSessionsRepository(
        ILogger<BioSessionsRepository> logger,
        AppDbContext dbContext,
        BioDataStorage bioDataStorage,
        ModelConverter mc,
        ICombProvider combProvider,
        Melsano.Abstractions.ITimeProvider timeProvider,
        ISystemInfoProvider systemInfoProvider,
        RequestContext requestContext)
    {
        _logger = logger;
        _dbContext = dbContext;
        _bioDataStorage = bioDataStorage;
        _mc = mc;
        _combProvider = combProvider;
        _timeProvider = timeProvider;
        _systemInfoProvider = systemInfoProvider;
        _requestContext = requestContext;
    }

    /// <summary>
    /// Returns null when no row matches. No navigation properties are included, so use the Load*
    /// methods below before reading them.
    /// </summary>
    public async Task<BioSession?> GetByIdAsync(Guid id)
    {
        return await _dbContext.BioSessions.Where(bs => bs.Id == id)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// When includeBioSession is true, the owning session is loaded eagerly, so callers can read
    /// blob.Session without a second query.
    /// </summary>
    private IQueryable<BioSessionDataBlob> getDataBlobsQuery(bool includeBioSession)
    {
        if (includeBioSession)
        {
            return _dbContext.BioSessionDataBlobs.Include(bdb => bdb.Session);
        }

        return _dbContext.BioSessionDataBlobs;
    }

    public async Task<BioSessionDataBlob?> GetDataBlobByIdAsync(Guid dataBlobId, bool includeBioSession = false)
    {
        return await getDataBlobsQuery(includeBioSession).Where(bdb => bdb.Id == dataBlobId)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Queries only while the navigation is null, treated as not yet loaded. A non-null collection
    /// is left as it is, which makes repeated calls cheap.
    /// </summary>
    public async Task LoadConnectionsAsync(BioSession bioSession)
    {
        if (bioSession.Connections == null)
        {
            await _dbContext.Entry(bioSession).Collection(bas => bas.Connections).LoadAsync();
        }
    }

    public async Task LoadDatavalidSessionsAsync(BioSession bioSession)
    {
        if (bioSession.DatavalidSessions == null)
        {
            await _dbContext.Entry(bioSession).Collection(bas => bas.DatavalidSessions).LoadAsync();
        }
    }

    public async Task LoadDatablobsAsync(BioSession bioSession)
    {
        if (bioSession.DataBlobs == null)
        {
            await _dbContext.Entry(bioSession).Collection(bas => bas.DataBlobs).LoadAsync();
        }
    }

    /// <summary>
    /// Eager-loads the parent session together with all of its connections, so the caller can
    /// inspect the sibling connections of the same session.
    /// </summary>
    public async Task<BioSessionConnection?> GetConnectionByIdAsync(Guid id)
    {
        return await _dbContext.BioSessionConnections.Include(bsp => bsp.Session).ThenInclude(bs => bs.Connections)
            .Where(bsp => bsp.Id == id).FirstOrDefaultAsync();
    }
    
    /// <summary>
    /// Wraps the nullable lookup and throws a plain Exception naming the id when the connection is
    /// missing.
    /// </summary>
    public async Task<BioSessionConnection> GetRequiredConnectionByIdAsync(Guid id)
    {
        var c = await GetConnectionByIdAsync(id);
        return c ?? throw new Exception($"Connection not found: {id}");
    }

    public async Task<BioSession> GetRequiredByIdAsync(Guid id)
    {
        var c = await GetByIdAsync(id);
        return c ?? throw new Exception($"BioSession not found: {id}");
    }

    /// <summary>
    /// Versions are stamped before the entity is tracked. ??= keeps any SystemVersion or
    /// ClientVersion that the caller already set.
    /// </summary>
    public async Task AddSessionAsync(BioSession session)
    {
        stampVersions(session);
        await _dbContext.BioSessions.AddAsync(session);
    }
    
    /// <summary>
    /// Overload for the document face-matching session type, which is added through its own DbSet
    /// after the same version stamping.
    /// </summary>
    public async Task AddSessionAsync(BioIdentificationDocumentFaceMatchingSession session)
    {
        stampVersions(session);
        await _dbContext.BioIdentificationDocumentFaceMatchSessions.AddAsync(session);
    }

    private void stampVersions(BioSession session)
    {
        session.SystemVersion ??= _systemInfoProvider.GetFullProductVersion();
        session.ClientVersion ??= _requestContext.ClientVersion;
    }

    public async Task AddConnectionAsync(BioSessionConnection conn)
    {
        await _dbContext.BioSessionConnections.AddAsync(conn);
    }

    /// <summary>
    /// Null or empty bytes are rejected before any id is created or storage is touched.
    /// </summary>
    public async Task<BioSessionDataBlob> StoreDataBlobV1Async(BioSession session, BioSessionDataBlobTypes type, byte[] rawBytes,
        string contentType)
    {
        if (rawBytes.IsNullOrEmpty())
        {
            throw new InvalidOperationException();
        }

        // This COMB id is both the database key and the object name in the BioSessionData folder,
        // so LoadDataBlobV1Async can find the bytes from the row alone.
        var id = _combProvider.Create();

        // RawContentInfo records the plaintext length and the hex hash of the raw bytes, while the
        // storage call returns the corresponding info for the stored form.
        var rawContentInfo = new DataBlobInfo(rawBytes.Length,
            Util.CreateBioSessionDataBlobHasher().ComputeHash(rawBytes).ConvertToHexString());

        // The storage write happens before the row is tracked, so the object exists in storage
        // even if the context is never saved.
        var encryptedContentInfo = await _bioDataStorage.PutAndComputeDigestAsync(
            Melsano.TelreTo.Site.Classes.BlobStorageFolders.BioSessionData, id.ToString(), rawBytes);

        var dataBlob = new BioSessionDataBlob
        {
            Id = id,
            Session = session,
            Type = type,
            ContentType = contentType,
            Version = 1,
            DateCreated = _timeProvider.Now,
            EncryptedContentInfo = encryptedContentInfo,
            RawContentInfo = rawContentInfo
        };

        await _dbContext.BioSessionDataBlobs.AddAsync(dataBlob);

        return dataBlob;
    }

    /// <summary>
    /// Reads the in-memory DataBlobs collection, so call LoadDatablobsAsync first. The id ordering
    /// only breaks ties between blobs with the same DateCreated.
    /// </summary>
    public BioSessionDataBlob? GetLatestDataBlob(BioSession session, BioSessionDataBlobTypes type)
    {
        // order by date and then just in case use the GUID
        return session.DataBlobs.Where(db => db.Type == type)
            .OrderByDescending(db => db.DateCreated)
            .ThenByDescending(db => db.Id).FirstOrDefault();
    }

    /// <summary>
    /// Only version 1 blobs are readable here. The key is the blob id string, matching
    /// StoreDataBlobV1Async.
    /// </summary>
    public async Task<byte[]> LoadDataBlobV1Async(BioSessionDataBlob dataBlob)
    {
        if (dataBlob.Version != 1)
        {
            throw new InvalidOperationException();
        }

        return 
            await _bioDataStorage.GetAsync(Melsano.TelreTo.Site.Classes.BlobStorageFolders.BioSessionData, dataBlob.Id.ToString());
    }

    /// <summary>
    /// Skips the query when there is no IdentifiedSubjectId, because there would be nothing to
    /// load.
    /// </summary>
    public async Task LoadIdentifiedSubjectAsync(BioIdentificationSession identification)
    {
        if (identification.IdentifiedSubject == null && identification.IdentifiedSubjectId.HasValue)
        {
            await _dbContext.Entry(identification).Reference(bas => bas.IdentifiedSubject).LoadAsync();
        }
    }

    public async Task LoadManualValidationAsync(BioAuthenticationSession authenticationSession)
    {
        if (authenticationSession.ManualValidation == null)
        {
            await _dbContext.Entry(authenticationSession).Reference(bas => bas.ManualValidation).LoadAsync();
        }
    }

    /// <summary>
    /// The second step dereferences Subject directly, so it expects the first step to have produced
    /// a non-null subject.
    /// </summary>
    public async Task LoadAuthenticationSubjectAsync(BioAuthenticationSession authenticationSession)
    {
        if (authenticationSession.Subject == null)
        {
            await _dbContext.Entry(authenticationSession).Reference(bas => bas.Subject).LoadAsync();
        }

        if (authenticationSession.Subject.FaceTecSubject == null)
        {
            await _dbContext.Entry(authenticationSession.Subject).Reference(bas => bas.FaceTecSubject).LoadAsync();
        }
    }

    /// <summary>
    /// Success always comes with an end time, so DateEnded marks every finished session.
    /// </summary>
    public void SetSessionSucceeded(BioSession session)
    {
        session.DateEnded = _timeProvider.Now;
        session.Success = true;
    }

    /// <summary>
    /// A null abortReason leaves any existing AbortReason untouched, while DateEnded and Success
    /// are always overwritten.
    /// </summary>
    public void SetSessionFailed(BioSession session, BioSessionAbortReasons? abortReason = null,
        BioAuthenticationFailures? authenticationFailure = null,
        BioIdentificationFailures? identificationFailure = null)
    {
        session.DateEnded = _timeProvider.Now;
        session.Success = false;
        
        if (abortReason != null)
        {
            session.AbortReason = abortReason;
        }

        // The failure is derived when not given. For example, abortReason TimedOut with no
        // explicit failure gives TimedOut, and no reason at all gives Unknown. The two type checks
        // run independently.
        if (session is BioAuthenticationSession authenticationSession)
        {
            authenticationSession.Failure =
                authenticationFailure ?? (abortReason == BioSessionAbortReasons.TimedOut
                    ? BioAuthenticationFailures.TimedOut
                    : BioAuthenticationFailures.Unknown);
        }

        if (session is BioIdentificationSession identificationSession)
        {
            identificationSession.Failure =
                identificationFailure ?? (abortReason == BioSessionAbortReasons.TimedOut
                    ? BioIdentificationFailures.TimedOut
                    : BioIdentificationFailures.Unknown);
        }
    }

    /// <summary>
    /// Nothing is written when both inputs are null. FaceData is always created, though its
    /// FaceImage may be null when only document data is passed.
    /// </summary>
    public async Task StoreSessionResultBlobAsync(BioSession bioSession, LoadedFaceReference? faceData = null,
        LoadedIdentificationDocumentReference? documentData = null)
    {
        if (faceData != null || documentData != null)
        {
            var resultData = new BioSessionResultStorageData
            {
                FaceData = new BioSessionFaceStorageData
                {
                    FaceImage = faceData?.Image
                },
                DocumentData = documentData?.ToStorageData()
            };
            await _bioDataStorage.PutAsJsonAsync(BlobStorageFolders.BioSessionResults, bioSession.Id, resultData);
            // The version is set only after the put succeeds. It is tracked like any other change,
            // so the caller must still save.
            bioSession.ResultBlobVersion = resultData.GetVersion();
        }
    }

    /// <summary>
    /// Persistence failures are logged and swallowed, so the caller's own error handling for the
    /// original exception continues.
    /// </summary>
    public async Task TryPersistServerErrorAsync(BioSession session, Exception cause)
    {
        try
        {
            _logger.LogError(cause, "Bio session ended due to server error -- bioSessionId: {BioSessionId}", session.Id);

            // An already set AbortReason wins. Otherwise ApiException maps to ApiException and any
            // other exception maps to InternalServerError.
            session.AbortReason ??= cause is ApiException
                ? BioSessionAbortReasons.ApiException
                : BioSessionAbortReasons.InternalServerError;
            session.DateEnded = _timeProvider.Now;
            // Saves every pending change on the shared context, not just this session.
            await _dbContext.SaveChangesAsync();
        }
        catch (Exception innerEx)
        {
            _logger.LogError(innerEx, "Error persisting bio session internal server error -- bioSessionId: {BioSessionId}",
                session.Id);
        }
    }

    /// <summary>
    /// A null subscriptionId means no subscription filter. The subject filter is a prefix match,
    /// not an exact match.
    /// </summary>
    public Task<PaginatedSearchResponse<BioSessionSummary>> ListAsync(Guid? subscriptionId,
        BioSessionSearchParams searchParams)
    {
        var query = _dbContext.BioSessions.AsNoTracking();

        if (subscriptionId != null)
        {
            query = query.Where(bs => bs.SubscriptionId == subscriptionId.Value);
        }

        if (!string.IsNullOrEmpty(searchParams.SubjectIdentifier))
        {
            query = query.Where(bs => bs.SubjectIdentifier.StartsWith(searchParams.SubjectIdentifier));
        }

        if (searchParams.SessionType != null)
        {
            // The code is resolved before the lambda, so the query compares TypeCode against a
            // plain value rather than calling GetCode inside the expression.
            var code = searchParams.SessionType.Value.GetCode();
            query = query.Where(bs => bs.TypeCode == code);
        }

        return toSummaryListAsync(query, searchParams);
    }

    public Task<PaginatedSearchResponse<BioSessionSummary>> ListAuthenticationSessionsAsync(Guid subjectId,
        BioSessionSearchParams searchParams)
    {
        // OfType limits rows to authentication sessions, which exposes SubjectId for the filter.
        var query = _dbContext.BioSessions.AsNoTracking().OfType<BioAuthenticationSession>();
        query = query.Where(bs => bs.SubjectId == subjectId);
        return toSummaryListAsync(query, searchParams);
    }

    public Task<PaginatedSearchResponse<BioSessionSummary>> ListEnrollmentSessionsAsync(Guid subjectId,
        BioSessionSearchParams searchParams)
    {
        var query = _dbContext.BioSessions.AsNoTracking().OfType<BioEnrollmentSession>();
        query = query.Where(bs => bs.EnrolledSubjectId == subjectId);
        return toSummaryListAsync(query, searchParams);
    }

    /// <summary>
    /// Pages on DateCreatedUtc and maps each row to a summary with the model converter. The date
    /// filters come from the search parameters.
    /// </summary>
    private async Task<PaginatedSearchResponse<BioSessionSummary>> toSummaryListAsync(IQueryable<BioSession> query,
        PaginatedSearchByDateParams dateSearchParams)
    {
        return await query.ToDtoPaginatedSearchResponseByDateAsync(bs => bs.DateCreatedUtc, bs => _mc.ToSummary<BioSessionSummary>(bs),
            bs => bs.DateCreated,
            dateSearchParams);
    }

    /// <summary>
    /// Reads the JSON that StoreSessionResultBlobAsync wrote under the session id in the
    /// BioSessionResults folder.
    /// </summary>
    public async Task<BioSessionResultStorageData?> GetBioSessionResultDataAsync(BioSession bioSession)
    {
        return await _bioDataStorage.GetAsJsonAsync<BioSessionResultStorageData>(BlobStorageFolders.BioSessionResults,
            bioSession.Id);
    }
}
