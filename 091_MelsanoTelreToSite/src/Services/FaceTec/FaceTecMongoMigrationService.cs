/*
 * Copies FaceTec sessions from a remote Mongo-backed store into the relational database. RunAsync
 * first pages remote session identifiers into local FaceTecMongoSession rows. It then optionally
 * migrates by subject, with several subjects in parallel, each in its own DI scope. It then
 * optionally migrates session by session, in the fixed order liveness, match, enrollment. Each
 * migration fetches the full remote session and builds a bio session, a FaceTec session and an
 * attempt, then stores the attempt data and marks the local row migrated; successful attempts also
 * create or update the bio subject. Every loop stops once the time provider reaches the given
 * limit, which is checked before each batch.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Mongo;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RT.Comb;

namespace Melsano.TelreTo.Site.Services.FaceTec
{
    /// <summary>
    /// The subject migrator resolves further instances of this class from new scopes, so parallel
    /// subjects run with their own scope's dependencies instead of this instance's fields.
    /// </summary>
    public class FaceTecMongoMigrationService
    {
        private IOptions<BioConfig> bioOptions;
        private ILogger<FaceTecMongoMigrationService> logger;
        private EntitiesRepository entitiesRepository;
        private FaceTecMongoClient mongoClient;
        private BioSessionsRepository bioSessionsRepository;
        private FaceTecService faceTecService;
        private FaceTecRepository faceTecRepository;
        private FaceTecMongoSessionsRepository mongoSessionsRepository;
        private BioSubjectsService bioSubjectsService;
        private AppDbContext dbContext;
        private ICombProvider combProvider;
        private ITimeProvider timeProvider;
        private IServiceProvider serviceProvider;
        /// <summary>
        /// Only sessions of these three types pass the check in the inner migrateAsync; rows of any
        /// other type return null there and are left unchanged.
        /// </summary>
        private readonly BioSessionTypes[] migrateableSessionTypes = [BioSessionTypes.Liveness3d, BioSessionTypes.Enrollment3d, BioSessionTypes.Match3d3d];

        /// <summary>
        /// A null or empty string gives null rather than an empty array, so missing images and
        /// scans stay null in the storage data; malformed base64 makes Convert.FromBase64String
        /// throw a FormatException.
        /// </summary>
        private static byte[] getMongoBytes(string base64)
        {
            if (!string.IsNullOrEmpty(base64))
            {
                return Convert.FromBase64String(base64);
            }
            return null;
        }

        /// <summary>
        /// The loader runs first so the migrators find local rows to work on. All phases share one
        /// time limit, so if the loader uses it up, the later loops exit without migrating
        /// anything.
        /// </summary>
        public async Task RunAsync(FaceTecMongoMigrationConfig config, DateTimeOffset limit, CancellationToken ct)
        {
            Subscription sub = await entitiesRepository.GetRequiredSubscriptionAsync(config.SubscriptionId);

            await runLoaderAsync(sub, config, limit, ct);
            if (config.MigrateSubjects)
            {
                await runSubjectMigratorAsync(config, limit, sub, ct);
            }
            if (config.MigrateBySessions)
            {
                await runMigratorAsync(BioSessionTypes.Liveness3d, config, limit, sub, ct);
                await runMigratorAsync(BioSessionTypes.Match3d3d, config, limit, sub, ct);
                await runMigratorAsync(BioSessionTypes.Enrollment3d, config, limit, sub, ct);
            }
        }

        /// <summary>
        /// Pages through remote identifiers using the MongoId of the latest stored row as a cursor,
        /// so a rerun resumes where the previous run stopped; on the first run the cursor is null.
        /// </summary>
        private async Task runLoaderAsync(Subscription sub, FaceTecMongoMigrationConfig config, DateTimeOffset limit, CancellationToken ct)
        {
            FaceTecMongoSession lastKnownSession = await mongoSessionsRepository.GetLatestKnownMongoSessionAsync(sub.Id, ct);

            while (timeProvider.Now < limit)
            {
                List<FaceTecMongoSessionIdentifierDto> newSessions = await mongoClient.RemoteListSessionsAsync(config, lastKnownSession?.MongoId, ct);
                // An empty page means the remote list has been fully read.
                if (newSessions.Count == 0)
                {
                    logger.LogInformation("All remote mongo sessions have been loaded for subscription {SubscriptionId}", sub.Id);
                    break;
                }

                List<FaceTecMongoSession> addedMongoSessions = await mongoSessionsRepository.AddMongoSessionsAsync(
                    newSessions.ConvertAll(sessionIdentifier => new FaceTecMongoSession
                    {
                        Id = combProvider.Create(),
                        SubscriptionId = sub.Id,
                        MongoId = sessionIdentifier.Id,
                        CallDataPath = sessionIdentifier.CallDataPath,
                        CallDataDate = sessionIdentifier.CallDataDate,
                        ExternalDatabaseRefId = sessionIdentifier.ExternalDatabaseRefId,
                        DateLoaded = timeProvider.Now
                    }), ct);

                // The last row returned by the repository becomes the cursor for the next remote
                // page.
                lastKnownSession = addedMongoSessions.Last();
                logger.LogInformation("Loaded {LoadCount} mongo sessions for subscription {SubscriptionId}", newSessions.Count, sub.Id);

                // Save the context after each load
                await dbContext.SaveChangesAsync(ct);

                // The delay observes the token, so cancelling during the pause throws instead of
                // starting another load.
                await Task.Delay(config.DelayBetweenLoads, ct);
            }
        }

        /// <summary>
        /// Enrollments run before authentications because migrating a match requires the subject to
        /// exist already, and a successful enrollment migration is what creates it. Rows that
        /// already carry a MigratedAttemptId are skipped, since the inner migrateAsync throws on
        /// them. Sessions run one after another within a subject.
        /// </summary>
        public async Task MigrateSubjectIdentifierAsync(Guid subId, string subjectIdentifier, FaceTecMongoMigrationConfig config, CancellationToken ct)
        {
            logger.LogInformation("Migrating mongo subject {SubjectIdentifier} on subscription {SubscriptionId}", subjectIdentifier, subId);

            List<FaceTecMongoSession> allSessionsForSubject = await mongoSessionsRepository.GetMongoSessionsByExternalDatabaseRefIdAsync(
                subId,
                subjectIdentifier,
                [MongoCallDataPath(BioSessionTypes.Enrollment3d), MongoCallDataPath(BioSessionTypes.Match3d3d) ],
                ct);
            logger.LogInformation("Found {SessionCount} sessions for {SubjectIdentifier} on subscription {SubscriptionId}", 
                allSessionsForSubject.Count, subjectIdentifier, subId);
            if (allSessionsForSubject.Count == 0)
            {
                return;
            }

            // Rows whose type is neither enrollment nor match are ignored here.
            List<FaceTecMongoSession> enrollments = allSessionsForSubject.FindAll(ms => ms.BioSessionType == BioSessionTypes.Enrollment3d);
            List<FaceTecMongoSession> authentications = allSessionsForSubject.FindAll(ms => ms.BioSessionType == BioSessionTypes.Match3d3d);

            foreach (FaceTecMongoSession enrollment in enrollments)
            {
                if (!enrollment.MigratedAttemptId.HasValue)
                {
                    await migrateAsync(enrollment, config, ct);
                }
            }
            foreach (FaceTecMongoSession authentication in authentications)
            {
                if (!authentication.MigratedAttemptId.HasValue)
                {
                    await migrateAsync(authentication, config, ct);
                }
            }
            logger.LogInformation("Migrated mongo subject {SubjectIdentifier} on subscription {SubscriptionId}", subjectIdentifier, subId);
        }

        /// <summary>
        /// Each round requests three times the concurrency limit, removes duplicate subject ids and
        /// starts at most the limit. For example, with SubjectsToMigrateConcurrently = 4, twelve
        /// ids are requested; if seven are distinct, four run in parallel and the other three are
        /// not started this round.
        /// </summary>
        private async Task runSubjectMigratorAsync(FaceTecMongoMigrationConfig config, DateTimeOffset limit, Subscription sub, CancellationToken ct)
        {
            while (timeProvider.Now < limit)
            {
                int concurrent = config.SubjectsToMigrateConcurrently;

                string callDataPath = MongoCallDataPath(BioSessionTypes.Enrollment3d);

                // We find a bunch more than requested because they might be duplicated, and also might be unsuitable for migration
                List<string> nextSubjectIdsToMigrate = await mongoSessionsRepository.GetNextSubjectsToMigrateAsync(sub.Id, callDataPath, concurrent * 3, ct);
                List<string> subjectIdsToMigrate = new HashSet<string>(nextSubjectIdsToMigrate).ToList();
                // Breaks when the list is null or empty: for a count of 0, `0 > 0` is false, and
                // `false != true` is true.
                if (subjectIdsToMigrate?.Count > 0 != true)
                {
                    logger.LogInformation("All known mongo subjects have been processed for subscription {SubscriptionId}", sub.Id);
                    break;
                }

                List<Task> tasks = new List<Task>();
                for (int i = 0; i < subjectIdsToMigrate.Count && i < concurrent; i++)
                {
                    // The id is copied into a local so each lambda captures its own value rather
                    // than the shared loop variable.
                    string nextToMigrate = subjectIdsToMigrate[i];
                    tasks.Add(runOnScopeAsync(async scope =>
                    {
                        try
                        {
                            // Resolves an instance from the new scope, so each parallel subject
                            // uses that scope's repositories and context rather than this
                            // instance's, which other tasks would also be using.
                            FaceTecMongoMigrationService fmm = scope.ServiceProvider.GetRequiredService<FaceTecMongoMigrationService>();
                            await fmm.MigrateSubjectIdentifierAsync(sub.Id, nextToMigrate, config, ct);
                        }
                        catch(Exception exc)
                        {
                            // Errors are logged and swallowed, so one failing subject does not
                            // fault the batch; this includes cancellation exceptions thrown inside
                            // the task.
                            logger.LogError(exc, $"An error occurred while migrating {nextToMigrate} for sub {sub.Id}");
                        }
                    }));
                }
                // The next round starts only after every subject in this round has finished.
                await Task.WhenAll(tasks);
                if (config.DelayBetweenMigrations > TimeSpan.Zero)
                {
                    await Task.Delay(config.DelayBetweenMigrations, ct);
                }
            }
        }

        /// <summary>
        /// The scope is disposed only after the awaited task completes, because the await sits
        /// inside the using.
        /// </summary>
        private async Task runOnScopeAsync(Func<IServiceScope, Task> task)
        {
            using var scope = serviceProvider.CreateScope();
            await task(scope);
        }

        /// <summary>
        /// Migrates one session at a time and asks the repository afresh on each iteration instead
        /// of keeping a cursor. A type with no call data path throws NotSupportedException.
        /// </summary>
        private async Task runMigratorAsync(BioSessionTypes sessionType, FaceTecMongoMigrationConfig config, DateTimeOffset limit, Subscription sub, CancellationToken ct)
        {
            while (timeProvider.Now < limit)
            {
                string callDataPath = MongoCallDataPath(sessionType) ?? throw new NotSupportedException();

                FaceTecMongoSession nextToMigrate = await mongoSessionsRepository.GetNextMongoSessionToMigrateAsync(sub.Id, callDataPath, ct);
                if (nextToMigrate == null)
                {
                    logger.LogInformation("All known {SessionType} mongo sessions have been processed for subscription {SubscriptionId}", sessionType, sub.Id);
                    break;
                }

                await migrateAsync(nextToMigrate, config, ct);

                if (config.DelayBetweenMigrations > TimeSpan.Zero)
                {
                    await Task.Delay(config.DelayBetweenMigrations, ct);
                }
            }
        }

        private async Task migrateAsync(FaceTecMongoSession nextToMigrate, FaceTecMongoMigrationConfig config, CancellationToken ct)
        {
            // Fetches the full remote session first, because the local row holds only identifiers
            // and call metadata.
            FaceTecMongoSessionDto mongoDto = await mongoClient.RemoteGetSessionAsync(config, nextToMigrate.MongoId, ct);

            BioSession attempt = await migrateAsync(nextToMigrate, mongoDto, ct);

            logger.LogInformation("Migrated mongo session {MongoId} to {AttemptId} for subscription {SubscriptionId}",
                nextToMigrate.MongoIdStr, attempt.Id, nextToMigrate.SubscriptionId);
        }

        /// <summary>
        /// Maps each migratable session type to its remote call data path and returns null for any
        /// other type; these paths select local rows in every migration loop.
        /// </summary>
        public static string MongoCallDataPath(BioSessionTypes sessionType) => sessionType switch
        {
            BioSessionTypes.Liveness3d => "/liveness-3d",
            BioSessionTypes.Enrollment3d => "/enrollment-3d",
            BioSessionTypes.Match3d3d => "/match-3d-3d",
            _ => null,
        };

        /// <summary>
        /// Decodes the base64 fields into bytes, copies the remaining fields across, and adds the
        /// match level for match storage. A missing MatchLevel becomes the default value of its
        /// type.
        /// </summary>
        private TStorage convertMongoDtoToFaceScanStorageData<TStorage>(FaceTecMongoSessionDto mongoDto) where TStorage : FaceTecFaceScanAttemptStorageData, new()
        {
            TStorage faceScanAttemptStorageData = new()
            {
                AdditionalSessionData = mongoDto.AdditionalSessionData,
                AuditTrailImage = getMongoBytes(mongoDto.Data.AuditTrailImage),
                Error = mongoDto.Error,
                FaceMap = getMongoBytes(mongoDto.Data.FaceMap),
                FaceScan = getMongoBytes(mongoDto.Data.OriginalFaceScan),
                FaceScanSecurityChecks = mongoDto.FaceScanSecurityChecks,
                LowQualityAuditTrailImage = getMongoBytes(mongoDto.Data.LowQualityAuditTrailImage),
                ServerInfo = mongoDto.ServerInfo,
                Success = mongoDto.Success,
                WasProcessed = mongoDto.WasProcessed
            };
            if (faceScanAttemptStorageData is FaceTecMatch3d3dAttemptStorageData matchStorage)
            {
                matchStorage.MatchLevel = mongoDto.MatchLevel.GetValueOrDefault();
            }

            return faceScanAttemptStorageData;
        }

        /// <summary>
        /// Builds and stores, in order, the bio session, the FaceTec session that references it,
        /// and the attempt that references that session. It then stores the attempt data, marks the
        /// local row migrated and, for a successful attempt, creates or updates the subject. A
        /// single SaveChangesAsync at the end writes the tracked changes. Throws if the row is
        /// already migrated.
        /// </summary>
        private async Task<BioSession> migrateAsync(FaceTecMongoSession mongoSession, FaceTecMongoSessionDto mongoDto, CancellationToken ct)
        {
            if (mongoSession.MigratedAttemptId != null)
            {
                throw new InvalidOperationException("Session alreary migrated");
            }
            // Returns null without changes when the FaceTec type is unknown or the bio type is not
            // migratable.
            if (mongoSession.FaceTecSessionType == null || !migrateableSessionTypes.Contains(mongoSession.BioSessionType.Value))
            {
                return null;
            }

            Guid subId = mongoSession.SubscriptionId;

            // Match sessions use the derived storage type so that MatchLevel is kept.
            FaceTecFaceScanAttemptStorageData faceScanAttemptStorageData = mongoSession.FaceTecSessionType == FaceTecSessionTypes.Match3d3d ?
                convertMongoDtoToFaceScanStorageData<FaceTecMatch3d3dAttemptStorageData>(mongoDto) : convertMongoDtoToFaceScanStorageData<FaceTecFaceScanAttemptStorageData>(mongoDto);

            // The original call date, not the migration time, is used for every timestamp and for
            // the time-based comb ids, so migrated ids follow the order of the original sessions.
            DateTimeOffset sessionDate = mongoDto.CallData.Date;
            DateTime sessionDateUtc = sessionDate.UtcDateTime;
            string externalDbRefId = mongoDto.ExternalDatabaseRefID;

            FaceTecSubject faceSubject = null;
            FaceTecSessionTypes ftSessionType = mongoSession.FaceTecSessionType.Value;
            BioSessionTypes bioSessionType = mongoSession.BioSessionType.Value;
            if (bioSessionType == BioSessionTypes.Match3d3d)
            {
                // Authentications require the subject to be already known (important for implicit session creation)
                faceSubject = await faceTecService.GetRequiredSubjectByIdentifierAsync(externalDbRefId, subId);
            }
            // After this check the token is not observed again until the final save.
            ct.ThrowIfCancellationRequested();

            // The bio session class is chosen by session type; the earlier filter already limits
            // the type to these three cases.
            Func<ImplicitBioSessionCreationData, BioSession> bioSessionCreator = bioSessionType switch
            {
                BioSessionTypes.Liveness3d => faceTecService.CreateImplicitBioSession<BioLivenessSession>,
                BioSessionTypes.Enrollment3d => faceTecService.CreateImplicitBioSession<BioEnrollmentSession>,
                BioSessionTypes.Match3d3d => faceTecService.CreateImplicitBioSession<BioAuthenticationSession>,
                _ => throw new NotSupportedException(),
            };

            // Start and end dates are both set to the original call date.
            BioSession bioSession = bioSessionCreator(new ImplicitBioSessionCreationData(
                subId,
                ftSessionType,
                externalDbRefId,
                faceSubject,
                sessionDate,
                sessionDate));

            bioSession.Success = faceScanAttemptStorageData.Success;
            await bioSessionsRepository.AddSessionAsync(bioSession);

            FaceTecSession ftSession = new()
            {
                Id = combProvider.Create(sessionDateUtc),
                BioSession = bioSession,
                DateStarted = sessionDate,
                AppId = faceScanAttemptStorageData.AdditionalSessionData.AppID,
                ClientIpAddress = faceScanAttemptStorageData.AdditionalSessionData.IpAddress,
                CoreServerSdkVersion = faceScanAttemptStorageData.ServerInfo.CoreServerSDKVersion,
                CustomServerSdkVersion = faceScanAttemptStorageData.ServerInfo.CustomOrStandardServerSDKVersion,
                DateSucceeded = faceScanAttemptStorageData.Success ? sessionDate : null,
                DeviceSdkVersion = faceScanAttemptStorageData.AdditionalSessionData.DeviceSDKVersion,
                InstallationId = faceScanAttemptStorageData.AdditionalSessionData.InstallationID,
                UserAgent = faceScanAttemptStorageData.AdditionalSessionData.UserAgent,
                Platform = faceScanAttemptStorageData.AdditionalSessionData.Platform,
                DeviceModel = faceScanAttemptStorageData.AdditionalSessionData.DeviceModel,
                Type = ftSessionType,
                MigratedFromMongo = true
            };

            await faceTecRepository.AddAsync(ftSession);

            // FaceScanHash stays null when there is no face scan. A non-empty SessionID that is
            // not a valid Guid makes Guid.Parse throw a FormatException before anything is saved.
            FaceTecAttempt ftAttempt = new()
            {
                Id = combProvider.Create(sessionDateUtc),
                Date = sessionDate,
                FaceScanHash = faceScanAttemptStorageData.FaceScan.IsNullOrEmpty() ? 
                    null : 
                    FaceTecReplayCheckService.HashFaceTecData(faceScanAttemptStorageData.FaceScan),
                Success = mongoDto.Success,
                Session = ftSession,
                ServerSessionId = !string.IsNullOrEmpty(faceScanAttemptStorageData.AdditionalSessionData.SessionID) ? Guid.Parse(faceScanAttemptStorageData.AdditionalSessionData.SessionID) : null
            };

            await faceTecRepository.AddAsync(ftAttempt);

            // Store the attempt data
            await faceTecService.StoreAttemptDataAsync(ftAttempt, faceScanAttemptStorageData);

            // Setting MigratedAttempt is what later makes MigratedAttemptId non-null, so the
            // subject migrator skips this row and a second attempt to migrate it throws.
            mongoSession.MigratedAttempt = ftAttempt;
            mongoSession.DateMigrated = timeProvider.Now;

            // Subjects change only for successful attempts; for failed attempts only the session
            // records and attempt data are kept.
            if (ftAttempt.Success)
            {
                LoadedFaceReference faceRef = new LoadedFaceReference()
                {
                    FaceTecFaceMapBytes = faceScanAttemptStorageData.FaceMap,
                    Image = new()
                    {
                        Content = faceScanAttemptStorageData.AuditTrailImage,
                        ContentType = FaceTecContentTypes.FaceTecLivenessAuditTrailImageContentType
                    },
                    OriginFaceTecAttempt = ftAttempt,
                    OriginFaceTecSession = ftSession
                };

                // For enrollments, we need to create these subjects
                if (bioSession is BioEnrollmentSession enrollmentSession)
                {
                    // Uses the original session date as the subject's creation date; later match
                    // migrations look up this subject.
                    await bioSubjectsService.CreateBioSubjectAsync(enrollmentSession, faceRef, dateCreated: sessionDate);
                }
                // faceSubject is set here, because match sessions always load it through the
                // required lookup earlier; the face is replaced only when the configuration flag
                // allows it.
                if (bioSession is BioAuthenticationSession authenticationSession && bioOptions.Value.UpdateSubjectFaceOnLiveness3dAuthentications)
                {
                    await bioSubjectsService.UpdateBioSubjectFaceAsync(faceSubject.BioSubject, authenticationSession, faceRef);
                }
            }

            // The end date and the final success value come from the attempt.
            bioSession.DateEnded = sessionDate;
            bioSession.Success = ftAttempt.Success;

            // Writes the bio session, FaceTec session, attempt, subject changes and migrated
            // marker with one SaveChangesAsync call.
            await dbContext.SaveChangesAsync(ct);

            return bioSession;
        }
    }
}
