/*
 * Enrolls and searches face references in per-subscription search groups held on a FaceTec server,
 * keeping a local record for each enrolled identifier and a match row for each hit. Both public
 * entry points first turn the stored FaceMap into a form the search server can read, and re-export
 * it through the main server when the two servers use different encryption keys. They then pick
 * groups by whether a FaceMap is present. Before each search, the group is checked against local
 * records by probing its first and last identifiers, and it is rebuilt from the subjects' stored
 * references if either is absent.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.FaceTec;

public class FaceTecAbisService
{
    private readonly ILogger<FaceTecAbisService> logger;
    /// <summary>
    /// Supplies the record ids; ensureDatabaseIsReadyAsync orders records by these ids and probes
    /// the first and last of them on the server.
    /// </summary>
    private readonly ICombProvider combProvider;
    private readonly ITimeProvider timeProvider;
    private readonly AppDbContext dbContext;
    private readonly BioSubjectsService bioSubjectsService;
    private readonly FaceTecRepository faceTecRepository;
    /// <summary>
    /// Main FaceTec server client, used here only to re-export FaceMaps under the search server's
    /// key.
    /// </summary>
    private readonly FaceTecServerClient faceTecServerClient;
    private readonly FaceTecEncryptionKeyManager faceTecEncryptionKeyManager;
    /// <summary>
    /// Client for the search server, through which enrollment, search, existence checks and
    /// deletion all go.
    /// </summary>
    private readonly FaceTecAbisClient faceTecAbisClient;

    public FaceTecAbisService(
        ILogger<FaceTecAbisService> logger, ICombProvider combProvider,
        ITimeProvider timeProvider, AppDbContext dbContext,
        BioSubjectsService bioSubjectsService,
        FaceTecRepository faceTecRepository,
        FaceTecServerClient faceTecServerClient,
        FaceTecEncryptionKeyManager faceTecEncryptionKeyManager,
        FaceTecAbisClient faceTecAbisClient)
    {
        this.logger = logger;
        this.combProvider = combProvider;
        this.timeProvider = timeProvider;
        this.dbContext = dbContext;
        this.bioSubjectsService = bioSubjectsService;
        this.faceTecRepository = faceTecRepository;
        this.faceTecServerClient = faceTecServerClient;
        this.faceTecEncryptionKeyManager = faceTecEncryptionKeyManager;
        this.faceTecAbisClient = faceTecAbisClient;
    }

    /// <summary>
    /// With a FaceMap, enrolls the same face into the 3d3d group and then the 3d2d group, returning
    /// two records in that order. Without one, enrolls only into the 2d2d group and returns a
    /// single record. Groups are created on first use for the subscription, and enrollments run one
    /// after another, so a failure on the second group leaves the first record already added.
    /// </summary>
    public async Task<List<FaceTecAbisRecord>> EnrollAsync(Subscription sub, BioSession session, LoadedFaceReference faceReference)
    {
        var faceImage = faceReference.Image.Content;
        var faceMap = await normalizeFaceMapAsync(faceReference.FaceTecFaceMapBytes);

        List<FaceTecAbisRecord> enrollmentOperations;

        // Null here means the reference carried no FaceMap bytes.
        if (faceMap != null)
        {
            var db3d = await faceTecRepository.GetOrCreateAbisDatabaseAsync(sub.Id, FaceTecAbisDatabaseTypes.Subject3d3dFaceDb);
            var db2d = await faceTecRepository.GetOrCreateAbisDatabaseAsync(sub.Id, FaceTecAbisDatabaseTypes.Subject3d2dFaceDb);

            enrollmentOperations = new List<FaceTecAbisRecord>(2)
            {
                await enrollAsync(session, faceImage, faceMap, db3d),
                await enrollAsync(session, faceImage, faceMap, db2d)
            };
        }
        else
        {
            var db2d = await faceTecRepository.GetOrCreateAbisDatabaseAsync(sub.Id, FaceTecAbisDatabaseTypes.Subject2d2dFaceDb);

            enrollmentOperations = new List<FaceTecAbisRecord>(1)
            {
                await enrollAsync(session, faceImage, faceMap, db2d)
            };
        }

        return enrollmentOperations;
    }

    public async Task<List<FaceTecAbisMatch>> SearchAsync(Subscription sub, BioSession session, LoadedFaceReference faceReference)
    {
        var faceImage = faceReference.Image.Content;

        var faceMap = await normalizeFaceMapAsync(faceReference.FaceTecFaceMapBytes);

        // With a FaceMap the 3d3d group is searched; without one the 3d2d group is used, and
        // validateFaceRequirements in searchAsync decides whether that type can be searched
        // without a FaceMap.
        var db3d = await faceTecRepository.GetOrCreateAbisDatabaseAsync(sub.Id, (faceMap != null) ?
            FaceTecAbisDatabaseTypes.Subject3d3dFaceDb
            : FaceTecAbisDatabaseTypes.Subject3d2dFaceDb);

        var db2d = await faceTecRepository.GetOrCreateAbisDatabaseAsync(sub.Id, FaceTecAbisDatabaseTypes.Subject2d2dFaceDb);

        // Matches from the first group come first, then those from the 2d2d group, with no merging
        // of subjects found in both.
        var matches = await searchAsync(session, faceImage, faceMap, db3d);

        matches.AddRange(await searchAsync(session, faceImage, faceMap, db2d));

        return matches;
    }

    /// <summary>
    /// Each call gets a fresh id, which is also the identifier sent to the server, so identifiers
    /// returned by a search can be parsed back to this record.
    /// </summary>
    async Task<FaceTecAbisRecord> enrollAsync(BioSession session, byte[] faceImage, InterServerFaceMap? faceMap, FaceTecAbisDatabase db)
    {
        validateFaceRequirements(faceImage, faceMap, db.Type, FaceTecAbisDatabaseOperations.Enroll);

        var id = combProvider.Create();

        var record = new FaceTecAbisRecord
        {
            Id = id,
            Database = db,
            DateEnrolled = timeProvider.Now,
            EnrollmentSession = session
        };

        // Throws if the server rejects the enrollment, so AddAsync below is reached only for
        // accepted records.
        await enrollAsync(record, db, faceImage, faceMap);

        await faceTecRepository.AddAsync(record);

        return record;
    }

    /// <summary>
    /// Shared by first enrollment and by group reconstruction, which passes existing records so
    /// their ids are re-sent unchanged. Sends the FaceMap request when the group type enrolls in
    /// 3D, otherwise the raw image.
    /// </summary>
    async Task enrollAsync(FaceTecAbisRecord record, FaceTecAbisDatabase db, byte[] faceImage, InterServerFaceMap? faceMap)
    {
        var dbTypeBefore = db.Type;
        var identifier = record.Id.ToString();

        var enrollStartTime = timeProvider.Now;

        FaceTecServerAbisRecordEnrollResponse response;

        if (dbTypeBefore.IsEnroll3d())
        {
            // faceMap must be non-null on this branch; only one of UsableFaceMap or
            // ExternalFaceMap is set, depending on whether the FaceMap was re-exported.
            response = await faceTecAbisClient.Enroll3dOnDbAsync(new FaceTecServerAbis3dDbEnrollRequest
            {
                Identifier = identifier,
                FaceMap = faceMap.UsableFaceMap,
                ExternalFaceMap = faceMap.ExternalFaceMap,
                GroupName = db.SearchGroupName
            }, dbTypeBefore);
        }
        else
        {
            response = await faceTecAbisClient.Enroll2dOnDbAsync(new FaceTecServerAbis2dDbEnrollRequest
            {
                Identifier = identifier,
                Image = faceImage,
                GroupName = db.SearchGroupName
            }, dbTypeBefore);
        }

        var enrollEndTime = timeProvider.Now;

        var enrollTime = enrollEndTime - enrollStartTime;

        // Rounded up, so 12.1 ms is reported as 13 ms and any non-zero time as at least 1 ms.
        var enrollTimeMillis = (long)Math.Ceiling(enrollTime.TotalMilliseconds);

        if (!response.Success)
        {
            throw new Exception($"FaceTecAbis enrollment {identifier} failed on group {db.SearchGroupName} after {enrollTimeMillis} millis.");
        }

        // The first accepted enrollment marks the group as initialized, which lets searchAsync
        // query it.
        if (!db.Initialized)
        {
            db.DateInitialized = timeProvider.Now;
        }

        logger.LogInformation("FaceTecAbis enrollment {Id} completed on group {GroupName} after {EnrollTimeMillis} millis.",
            identifier, db.SearchGroupName, enrollTimeMillis);
    }

    /// <summary>
    /// Compares the server group with local records whose subjects are not deleted. An empty local
    /// set clears DateInitialized so the search is skipped. Otherwise the first record by id is
    /// probed, then the last; if either is missing or its probe was not processed, every local
    /// record is deleted on the server and enrolled again from its subject's current face
    /// reference.
    /// </summary>
    private async Task ensureDatabaseIsReadyAsync(FaceTecAbisDatabase db)
    {
        // checks that the group is not inconsistent due to problems in previous
        // destroys from the app server or FaceTec server.

        var recordsQuery = dbContext.FaceTecAbisRecords.AsNoTracking()
            .Where(r => r.DatabaseId == db.Id) // records of this group
                .Where(r => r.BioSubjectId != null) // on subjects
                    .Where(r => r.BioSubject.DateDeletedUtc == null) // not deleted
                .OrderBy(r => r.Id);

        var firstRecord = await recordsQuery.FirstOrDefaultAsync();

        if (firstRecord == null)
        {
            // empty group, just reset the date initialized so it will be treated as empty
            db.DateInitialized = null;
        }
        else
        {
            // Since our ids are progressive guids and they are ordered in FaceTec servers, we take the first and last records
            // of our database (by guid order) and we also take the first and last records of FaceTec servers (FaceTec guarantees
            // they are ordered). If it looks equivalent we are done. We look for inconsistencies in first and last records, and
            // if there are inconsistencies we rebuild the app db group.

            var firstRecordExistsInServer = await checkIfRecordExistsOnDbAsync(firstRecord, db);

            if (firstRecordExistsInServer)
            {
                var lastRecord = await recordsQuery.LastOrDefaultAsync();

                // A single record is both first and last, and it was already found.
                if (lastRecord.Id == firstRecord.Id)
                {
                    return;
                }

                var lastRecordExistsInServer = await checkIfRecordExistsOnDbAsync(lastRecord, db);
                if (lastRecordExistsInServer)
                {
                    return;
                }
            }

            logger.LogWarning("FaceTecAbis group {GroupName} is inconsistent. Reconstructing.", db.SearchGroupName);

            // Include loads each BioSubject, which is needed to reload its face reference;
            // re-enrollment writes only to the server, so the existing rows and ids are kept.
            var records = await recordsQuery.Include(r => r.BioSubject).ToListAsync();

            foreach (var record in records)
            {
                // Deletes first so that re-enrolling under the same identifier starts from no
                // entry.
                var destroyResult = await faceTecAbisClient.DeleteOnSearchDbAsync(new FaceTecServerAbisRecordInfoRequest
                {
                    GroupName = db.SearchGroupName,
                    Identifier = record.Id.ToString()
                }, db.Type);

                // Stops reconstruction at the first unprocessed delete, leaving the records
                // already re-enrolled on the server.
                if (!destroyResult.WasProcessed)
                {
                    throw new InvalidOperationException();
                }

                var refInfo = await bioSubjectsService.LoadSubjectFaceReferenceAsync(record.BioSubject);

                // Normalizes the subject's FaceMap again, so the current key ids on both servers
                // apply; a subject with no FaceMap bytes passes null.
                await enrollAsync(record, db, refInfo.Image.Content, await normalizeFaceMapAsync(refInfo.FaceTecFaceMapBytes));
            }
        }
    }

    /// <summary>
    /// A probe the server did not process counts as missing, which leads the caller to rebuild the
    /// whole group.
    /// </summary>
    async Task<bool> checkIfRecordExistsOnDbAsync(FaceTecAbisRecord record, FaceTecAbisDatabase db)
    {
        var recordInfo = await faceTecAbisClient.ExistsOnSearchDbAsync(
            new FaceTecServerAbisRecordInfoRequest { GroupName = db.SearchGroupName, Identifier = record.Id.ToString() },
            db.Type);
        if (!recordInfo.WasProcessed)
        {
            return false; // treated as non-existent
        }
        return recordInfo.Success;
    }

    /// <summary>
    /// Runs one search on one group and turns its hits into persisted matches. Validation comes
    /// before ensureDatabaseIsReadyAsync, so a missing FaceMap fails before any server call.
    /// </summary>
    private async Task<List<FaceTecAbisMatch>> searchAsync(BioSession session, byte[] faceImage, InterServerFaceMap? faceMap, FaceTecAbisDatabase db)
    {
        validateFaceRequirements(faceImage, faceMap, db.Type, FaceTecAbisDatabaseOperations.Search);

        var dbTypeBefore = db.Type;
        var matchLevel = getSearchMatchLevel(dbTypeBefore);

        FaceTecServerAbisSearchResponse searchResult = null;

        // just checks that the group is consistent with our database
        await ensureDatabaseIsReadyAsync(db);

        // Either the group never had an accepted enrollment or the readiness check found no live
        // records; searchResult stays null and an empty list is returned.
        if (!db.Initialized)
        {
            logger.LogInformation("FaceTecAbis group {GroupName} not initialized (0 records enrolled).", db.SearchGroupName);
        }
        else
        {
            logger.LogInformation("Starting FaceTecAbis search for BioSession {BioSessionId} on group {GroupName}.", session.Id, db.SearchGroupName);

            var searchStartTime = timeProvider.Now;

            if (dbTypeBefore.IsSearch3d())
            {
                // FaceMap is not null here due to validateFaceRequirements
                searchResult = await faceTecAbisClient.Search3dOnDbAsync(new FaceTecServerAbis3dDbSearchRequest
                {
                    GroupName = db.SearchGroupName,
                    FaceMap = faceMap.UsableFaceMap,
                    ExternalFaceMap = faceMap.ExternalFaceMap,
                    MinMatchLevel = matchLevel
                }, dbTypeBefore);
            }
            else
            {
                searchResult = await faceTecAbisClient.Search2dOnDbAsync(new FaceTecServerAbis2dDbSearchRequest
                {
                    GroupName = db.SearchGroupName,
                    Image = faceImage,
                    MinMatchLevel = matchLevel
                }, dbTypeBefore);
            }

            var searchEndTime = timeProvider.Now;

            var searchTime = searchEndTime - searchStartTime;

            var searchTimeMillis = (long)Math.Ceiling(searchTime.TotalMilliseconds);

            if (!searchResult.Success)
            {
                throw new Exception($"FaceTecAbis search failed on group {db.SearchGroupName} after {searchTimeMillis} millis.");
            }

            logger.LogInformation("FaceTecAbis search complete for BioSession {BioSessionId} on group {GroupName} after {SearchTimeMillis} millis.",
                session.Id, db.SearchGroupName, searchTimeMillis);
        }

        // Null when the search was skipped.
        var searchResults = searchResult?.Results;

        var matches = new List<FaceTecAbisMatch>();

        if (searchResults != null)
        {
            foreach (var result in searchResults)
            {
                // Parsed as a GUID because enrollment sent record ids as identifiers; an
                // identifier that is not a GUID makes Guid.Parse throw FormatException.
                var record = await faceTecRepository.GetAbisRecordByIdAsync(Guid.Parse(result.Identifier));

                // Hits whose record is unknown locally or has no subject are dropped without a log
                // entry.
                if (record?.BioSubject != null)
                {
                    // FaceTec may return inactivated but undeleted subjects
                    if (!record.BioSubject.DateDeleted.HasValue) // subject not yet deleted
                    {
                        // Each hit is registered for this session with the match level the server
                        // reported for it.
                        var match = await faceTecRepository.RegisterAbisMatchAsync(record, session.Id, result.MatchLevel);

                        matches.Add(match);
                    }
                }
            }
        }

        return matches;
    }

    /// <summary>
    /// Checks IsSearch3d first, so a type that searches in 3D gets 14 whatever it enrolls with. A
    /// type that enrolls in 3D but searches in 2D gets 6, the strictest listed 2D level, while any
    /// other type gets 4.
    /// </summary>
    private int getSearchMatchLevel(FaceTecAbisDatabaseTypes groupType)
    {
        // When enrolling on a 2D SearchGroup, the search must be initiated with a 2D probe face, FaceTec's values for 
        // the match levels are as follows: 
        // - Match Level 4 = desired False Accept Rate of 0.1% (1/1000)
        // - Match Level 5 = desired False Accept Rate of 0.01% (1/10000) (FaceTec default) 
        // - Match Level 6 = desired False Accept Rate of 0.002% (1 in 50,000) 
        // These values can be selected based on your use case. 
        // 
        // When enrolling on a 3D SearchGroup, the search must be initiated with a 3D probe face, FaceTec's values for the 
        // match levels are higher as 3D is a more intensive comparison and is inherently more secure: 
        // - Match Level 13 = desired False Accept Rate of 0.1% (1 in 1,000) 
        // - Match Level 14 = desired False Accept Rate of 0.01% (1 in 10,000) 
        // - Match Level 15 = desired False Accept Rate of 0.002% (1 in 50,000) 

        if (groupType.IsSearch3d())
        {
            return 14; // 15 is more restrictive
        }
        if (groupType.IsEnroll3d())
        {
            return 6;
        }
        return 4;  // 6 is more restrictive
    }

    /// <summary>
    /// Only a missing FaceMap for a 3D operation is rejected, and faceImage is not checked. The
    /// message speaks of enrolling even when the operation is a search.
    /// </summary>
    private static void validateFaceRequirements(byte[] faceImage, InterServerFaceMap? faceMap, FaceTecAbisDatabaseTypes dbType, FaceTecAbisDatabaseOperations operation)
    {
        if (dbType.Is3d(operation) && faceMap == null)
        {
            throw new InvalidOperationException("Trying to enroll on a 3D search group without FaceMap.");
        }
    }

    /// <summary>
    /// normalizeFaceMapAsync sets one of the two fields: UsableFaceMap when the original bytes are
    /// sent as is, ExternalFaceMap when they were exported under the search server's key.
    /// </summary>
    private record InterServerFaceMap(byte[]? UsableFaceMap = null, byte[]? ExternalFaceMap = null);

    /// <summary>
    /// Null and empty input both yield null, which EnrollAsync and SearchAsync use to choose their
    /// groups.
    /// </summary>
    private async Task<InterServerFaceMap?> normalizeFaceMapAsync(byte[]? faceMap, CancellationToken cancellationToken = default)
    {
        if (faceMap.IsNullOrEmpty())
        {
            return null; // there is no faceMap
        }

        if (!faceMap.IsNullOrEmpty())
        {
            // Passing null asks for the main server's current key id, and passing the search
            // client's HTTP client asks for the search server's.
            var mainKeyId = await faceTecEncryptionKeyManager.GetCurrentEncryptionKeyIdAsync(null);
            var abisKeyId = await faceTecEncryptionKeyManager.GetCurrentEncryptionKeyIdAsync(faceTecAbisClient.GetFaceTecHttpClient());

            if (mainKeyId != abisKeyId)
            {
                // First throws if the search server's key id has no row in FaceTecEncryptionKeys.
                var abisPublicKey = dbContext.FaceTecEncryptionKeys.Where(e => e.Id == abisKeyId).First().PublicKey;

                // The main server re-encrypts the FaceMap for the search server's public key;
                // cancellationToken reaches only this call.
                var exportResponse = await faceTecServerClient.ExportFaceMapAsync(new FaceTecServerExportFaceMapRequest
                {
                    FaceMap = faceMap,
                    PublicKey = FaceTecEncryptionKeyManager.FormatPemKey(abisPublicKey)
                }, cancellationToken);

                if (!exportResponse.WasProcessed || !exportResponse.Success)
                {
                    throw new InvalidOperationException();
                }

                return new InterServerFaceMap { ExternalFaceMap = exportResponse.ExportedFaceMapBase64 };
            }
        }

        // The key ids match, so the original bytes are sent unchanged.
        return new InterServerFaceMap { UsableFaceMap = faceMap };
    }
}
