/*
 * Runs the site's FaceTec face and identity-document flows: it calls the FaceTec server for 2D
 * liveness and face matching, writes face maps and attempt payloads to blob storage, and stages
 * rows in the shared EF context for the caller to save. On the read side it finds a bio session's
 * latest face-scan or id-scan FaceTec session, orders its attempts with those chosen for the id
 * scan first and then newest first, and reads each attempt's versioned blob according to the SDK
 * major version (9 or 10) and the session type. Legacy raw response blobs are migrated the first
 * time they are read. Document fields come from the chosen back attempt plus its MRZ, then from
 * the chosen front attempt, and otherwise from the first attempt that has document data. Each
 * image crop comes from the first attempt that has it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Legacy;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;
using Microsoft.Extensions.DependencyInjection;
using RT.Comb;
using Newtonsoft.Json;
using System.Globalization;

namespace Melsano.TelreTo.Site.Services.FaceTec;

/// <summary>
/// The class holds no mutable state of its own. The methods that create entities only stage them on
/// the shared dbContext and queue post-save actions, so nothing they add is committed until the
/// caller saves that context.
/// </summary>
public class FaceTecService
{
    private readonly ILogger<FaceTecService> logger;
    private readonly ICombProvider combProvider;
    private readonly ITimeProvider timeProvider;
    private readonly TransactionService transactionService;
    private readonly BioDataStorage bioDataStorage;
    private readonly FaceTecServerClient faceTecClient;
    private readonly FaceTecRepository faceTecRepository;
    /// <summary>
    /// The same context is used for staging in RegisterFaceMapAsync and CreateFaceTecSubjectAsync,
    /// and for the immediate saves in CheckV10ReplayAsync and DeleteFaceMapBlobAndSaveChangesAsync.
    /// Those immediate saves also commit anything else already pending on it.
    /// </summary>
    private readonly AppDbContext dbContext;
    /// <summary>
    /// Used only to open a separate DI scope during legacy blob migration, which gives the
    /// migration its own repository, service and context.
    /// </summary>
    private readonly IServiceProvider serviceProvider;
    private readonly TransactionLimitingService transactionLimitingService;
    private readonly FaceTecFaceMatchingService faceTecFaceMatchingService;
    private readonly FaceTecIdScanValidationService idScanValidationService;

    public FaceTecService(
        ILogger<FaceTecService> logger,
        ICombProvider combProvider,
        ITimeProvider timeProvider,
        TransactionService transactionService,
        BioDataStorage bioDataStorage,
        FaceTecServerClient faceTecClient,
        FaceTecRepository faceTecRepository,
        AppDbContext dbContext,
        IServiceProvider serviceProvider,
        TransactionLimitingService transactionLimitingService,
        FaceTecFaceMatchingService faceTecFaceMatchingService,
        FaceTecIdScanValidationService idScanValidationService)
    {
        this.logger = logger;
        this.combProvider = combProvider;
        this.timeProvider = timeProvider;
        this.transactionService = transactionService;
        this.bioDataStorage = bioDataStorage;
        this.faceTecClient = faceTecClient;
        this.faceTecRepository = faceTecRepository;
        this.dbContext = dbContext;
        this.serviceProvider = serviceProvider;
        this.transactionLimitingService = transactionLimitingService;
        this.faceTecFaceMatchingService = faceTecFaceMatchingService;
        this.idScanValidationService = idScanValidationService;
    }

    /// <summary>
    /// Removes the stored blob of a face map that is not the subject's current one, clears HasBlob
    /// and saves. It returns without doing anything when there is no blob, or when the map is the
    /// subject's current face map, which is only logged.
    /// </summary>
    public async Task DeleteFaceMapBlobAndSaveChangesAsync(FaceTecFaceMap faceMap, FaceTecSubject? subject = null)
    {
        if (!faceMap.HasBlob)
        {
            return;
        }

        // The subject is looked up by the face map's SubjectId only when the caller did not pass
        // one in.
        subject ??= await faceTecRepository.GetRequiredSubjectByIdAsync(faceMap.SubjectId).ConfigureAwait(false);

        // The current face map keeps its blob, and this case returns quietly instead of raising an
        // error.
        if (subject.CurrentFaceMapId == faceMap.Id)
        {
            logger.LogInformation("Ignored delete request for current faceMap for subjectId={SubjectId}, faceMapId={FaceMapId}.",
                subject.Id, faceMap.Id);
            return;
        }

        // The blob is deleted first, and the HasBlob = false flag only reaches the database
        // through the SaveChangesAsync that follows.
        await bioDataStorage.DeleteAsync(BlobStorageFolders.FaceTecFaceMaps, faceMap.Id.ToString());
        faceMap.HasBlob = false;
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Builds a face map entity without tracking it or storing anything. HasBlob keeps its default
    /// and SdkMajorVersion is fixed at 10.
    /// </summary>
    public static FaceTecFaceMap BuildV10FaceMap(Guid id, DateTimeOffset dateCreated,
        FaceTecSubject subject, Guid? encryptionKeyId)
    {
        return new FaceTecFaceMap
        {
            Id = id,
            DateCreated = dateCreated,
            Subject = subject,
            EncryptionKeyId = encryptionKeyId,
            SdkMajorVersion = 10
        };
    }

    /// <summary>
    /// Writes the face map bytes and the optional audit trail image as one JSON blob keyed by a new
    /// face map id, then adds the entity and returns it. It does not save. The subject only points
    /// at the new map once the caller's save succeeds.
    /// </summary>
    public async Task<FaceTecFaceMap> RegisterFaceMapAsync(byte[] faceMapData, byte[]? auditTrailImage,
                                        FaceTecSubject subject, Guid? encryptionKeyId, DateTimeOffset? creationDate = null)
    {
        var blobData = new FaceTecFaceMapJsonStorageData
        {
            FaceMap = faceMapData,
            AuditTrailImage = auditTrailImage
        };

        // With a creationDate, the COMB id is built from that instant in UTC, so the id orders
        // with the given date, and DateCreated uses the same value. Without one, both the id and
        // DateCreated come from the current time.
        var faceMap = BuildV10FaceMap(creationDate.HasValue ? combProvider.Create(creationDate.Value.UtcDateTime) : combProvider.Create(), creationDate ?? timeProvider.Now, subject, encryptionKeyId);

        // The blob is written before the row is added, so a failure here leaves nothing tracked.
        await bioDataStorage.PutAsJsonAsync(BlobStorageFolders.FaceTecFaceMaps, faceMap.Id, blobData);
        faceMap.HasBlob = true;

        await faceTecRepository.AddAsync(faceMap);

        // Yes, we only add if success because we insert the relation on the DbContextSaveChanges postSaveChangesAction
        dbContext.AddPostSaveChangesAction(() =>
        {
            subject.CurrentFaceMap = faceMap;
            // DateUpdated takes the time at which the post-save action runs, not the time of
            // registration.
            subject.DateUpdated = timeProvider.Now;
        });

        return faceMap;
    }

    /// <summary>
    /// A null payload leaves the attempt unchanged. Otherwise the payload is stored under the
    /// attempt id and its version is copied onto the attempt, and the caller must save it.
    /// Elsewhere a version of 0 means "no stored blob".
    /// </summary>
    public async Task StoreAttemptDataAsync(FaceTecAttempt attempt, IVersionedJsonStorageData? data)
    {
        if (data == null)
        {
            return;
        }

        await bioDataStorage.PutAsJsonAsync(BlobStorageFolders.FaceTecAttempts, attempt.Id, data);
        attempt.JsonStorageBlobVersion = data.GetVersion();
    }

    /// <summary>
    /// Returns true when an identical request body was already seen. On first sight it records the
    /// hash and saves at once, so resending the same bytes returns true.
    /// </summary>
    public async Task<bool> CheckV10ReplayAsync(Guid launchInfoId, byte[] requestBlob)
    {
        // The lookup is by the SHA-256 of the whole body only, so the same bytes count as a replay
        // whatever the launchInfoId.
        var sha256 = Util.ComputeSha256Digest(requestBlob);
        var isReplay = await faceTecRepository.FindV10ReplayCheckAsync(sha256) != null;

        if (!isReplay)
        {
            await dbContext.FaceTecReplayChecks.AddAsync(new FaceTecReplayCheck
            {
                Id = combProvider.Create(),
                LaunchInfoId = launchInfoId,
                Sha256Hash = sha256,
                DateCreated = timeProvider.Now
            });
            await dbContext.SaveChangesAsync();
        }

        return isReplay;
    }

    public async Task<bool> CheckLiveness2dAsync(BlobModel faceImage, CancellationToken ct = default)
    {
        // The limit check runs before any request is sent to the FaceTec server.
        await transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.FaceLiveness2DCheck);

        var liveness2dResponse = await faceTecClient.ProcessLiveness2dAsync(new FaceTecLiveness2dRequest
        {
            Image = faceImage.Content!
        }, ct);

        if (liveness2dResponse.WasProcessed)
        {
            // Only requests the server actually processed are registered as transactions, together
            // with their success flag.
            transactionService.RegisterFaceTecLiveness2d(liveness2dResponse.Success);
        }

        // Returns true only when the request was processed and succeeded. An unprocessed request
        // counts as failed.
        return liveness2dResponse?.WasProcessed == true && liveness2dResponse.Success;
    }

    /// <summary>
    /// Probes image quality by matching the image against itself at minSelfMatchLevel. The check
    /// passes only if the request was processed and succeeded, and the match level is returned
    /// either way. When throwNotProcessed is set, an unprocessed request raises
    /// InvalidOperationException instead.
    /// </summary>
    public async Task<ImageQualityCheckResult> CheckImageQualityAsync(BlobModel faceImage, int minSelfMatchLevel, bool throwNotProcessed=false)
    {
        var response = await faceTecFaceMatchingService.ProcessMatch2d2dAsync(new FaceTecMatch2d2dRequest
        {
            Image0 = faceImage.Content!,
            Image1 = faceImage.Content!,
            MinMatchLevel = minSelfMatchLevel
        });

        if (!response.WasProcessed && throwNotProcessed)
        {
            throw new InvalidOperationException();
        }

        return new ImageQualityCheckResult(response.WasProcessed && response.Success, response.MatchLevel);
    }

    /// <summary>
    /// Writes the outcome onto the bio session instead of returning it, and does not save.
    /// ResultMatchLevel is always set. Failure is set only when a portrait could not be processed.
    /// </summary>
    public async Task ProcessDocumentFaceMatch2d2dAsync(BioIdentificationDocumentFaceMatchingSession bioSession, BlobModel faceImage,
                                                        BlobModel documentFaceImage)
    {
        var response = await faceTecFaceMatchingService.ProcessMatch2d2dAsync(new FaceTecMatch2d2dRequest
        {
            Image0 = faceImage.Content!,
            Image1 = documentFaceImage.Content!,
            MinMatchLevel = bioSession.MinMatchLevel
        });


        // The subject portrait is checked first. If both images fail, only
        // SubjectPortraitNonProcessable is recorded.
        if (response.Image0ProcessingStatusEnumInt != ImageProcessingStatusEnumInt.FACE_FOUND_WITH_SUFFICIENT_QUALITY)
        {
            bioSession.Failure = DocumentFaceMatchingFailures.SubjectPortraitNonProcessable;
        }
        else if (response.Image1ProcessingStatusEnumInt != ImageProcessingStatusEnumInt.FACE_FOUND_WITH_SUFFICIENT_QUALITY)
        {
            bioSession.Failure = DocumentFaceMatchingFailures.DocumentPortraitNonProcessable;
        }
        bioSession.ResultMatchLevel = response.MatchLevel;
    }

    /// <summary>
    /// Matches a 3D face map against the 2D document portrait. Only the image's processing status
    /// is checked, and Failure is left unchanged when the image is processable.
    /// </summary>
    public async Task ProcessDocumentFaceMatch3d2dAsync(BioIdentificationDocumentFaceMatchingSession bioSession, byte[] faceMapBytes,
                                                        BlobModel documentFaceImage)
    {
        var response = await faceTecFaceMatchingService.ProcessMatch3d2dAsync(new FaceTecServerMatch3d2dFacePortraitRequest
        {
            FaceMap = faceMapBytes,
            Image = documentFaceImage.Content!,
            MinMatchLevel = bioSession.MinMatchLevel
        });

        // Any status other than FACE_FOUND_WITH_SUFFICIENT_QUALITY marks the document portrait as
        // not processable.
        if (response.ImageProcessingStatusEnumInt != ImageProcessingStatusEnumInt.FACE_FOUND_WITH_SUFFICIENT_QUALITY)
        {
            bioSession.Failure = DocumentFaceMatchingFailures.DocumentPortraitNonProcessable;
        }
        bioSession.ResultMatchLevel = response.MatchLevel;
    }

    public async Task<LoadedFaceReference?> LoadLastCapturedFaceAsync<T>(T bioSession,
        bool onlySuccessfull = true, bool loadData = true)
        where T : BioSession, IFaceLivenessSession
    {
        // The public entry point accepts only sessions whose liveness provider is the FaceTec SDK,
        // and throws for any other provider.
        if (bioSession.FaceLivenessProvider != FaceLivenessProviders.FaceTecSDK)
        {
            throw new InvalidOperationException();
        }

        return await loadLastCapturedFaceAsync(bioSession, onlySuccessfull, loadData);
    }

    /// <summary>
    /// Converts an attempt's legacy raw response blob into versioned storage data, stores it, fills
    /// in missing session details, and saves in its own scope. Errors are logged and swallowed. It
    /// returns null when there was no legacy blob or conversion failed, and the converted data when
    /// conversion succeeded, even if storing or saving failed afterwards.
    /// </summary>
    private async Task<FaceTecV9FaceScanAttemptStorageData?> tryMigrateLivenessAttemptBlobAsync(Guid attemptId)
    {
        FaceTecV9FaceScanAttemptStorageData? data = null;
        try
        {
            logger.LogInformation("Migrating FaceTecAttempt {FaceTecAttemptId} LegacyRawResponseBlob", attemptId);
            //avoid usage of this dbContext's repository and service because of problems with untrackable entities while modifying and saving
            using var scope = serviceProvider.CreateScope();
            var scopedRepository = scope.ServiceProvider.GetRequiredService<FaceTecRepository>();
            // This service instance is resolved in the new scope, so the JSON version it stamps
            // lands on the attempt tracked by the scoped context.
            var scopedService = scope.ServiceProvider.GetRequiredService<FaceTecService>();
            var attempt = await scopedRepository.GetAttemptByIdAsync(attemptId);
            var legacyRawResponseBlob = await faceTecRepository.GetLegacyAttemptBlobAsync<LegacyFaceTecLiveness3dServerResponse>(attemptId,
                BlobStorageFolders.FaceTecLiveness3d);
            if (legacyRawResponseBlob != null)
            {
                // Converts the legacy shape into FaceTecV9FaceScanAttemptStorageData.
                data = legacyRawResponseBlob.Update();

                // Once this is saved, the attempt's version is no longer 0, so later reads take
                // the normal versioned path instead of migrating again.
                await scopedService.StoreAttemptDataAsync(attempt, data);

                //sync details
                var session = attempt.Session;
                // Each `??` fills only a value that is missing. Session details that are already
                // set are never overwritten by the legacy data.
                session.AppId = session.AppId ?? data.AdditionalSessionData.AppID;
                session.InstallationId = session.InstallationId ?? data.AdditionalSessionData.InstallationID;
                session.ClientIpAddress = session.ClientIpAddress ?? data.AdditionalSessionData.IpAddress;
                session.DeviceSdkVersion = session.DeviceSdkVersion ?? data.AdditionalSessionData.DeviceSDKVersion;
                session.CoreServerSdkVersion = session.CoreServerSdkVersion ?? data.ServerInfo.CoreServerSDKVersion;
                session.CustomServerSdkVersion = session.CustomServerSdkVersion ?? data.ServerInfo.CustomOrStandardServerSDKVersion;
                session.Platform = session.Platform ?? data.AdditionalSessionData.Platform;
                session.DeviceModel = session.DeviceModel ?? data.AdditionalSessionData.DeviceModel;
                session.UserAgent = session.UserAgent ?? data.AdditionalSessionData.UserAgent;

                // Saves the scoped context, which persists the attempt's new version and the
                // filled-in session details together.
                await scopedRepository.DbContextSaveChangesAsync();
                logger.LogInformation("Migrated FaceTecAttempt {FaceTecAttemptId} LegacyRawResponseBlob", attemptId);
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "An error occurred while Migrating FaceTecAttempt {FaceTecAttemptId} LegacyRawResponseBlob", attemptId);
        }
        return data;
    }

    public async Task<BlobModel?> GetCapturedFaceImageAsync(FaceTecAttempt attempt)
    {
        // Only session types with 3D liveness have an audit trail image to return.
        if (!attempt.Session.Type.HasLiveness3d())
        {
            throw new NotSupportedException();
        }

        var faceTecFaceReference = await loadCapturedFaceAsync(attempt);

        return faceTecFaceReference?.Image;
    }

    /// <summary>
    /// Takes the latest face-scan session and its newest attempt, both filtered to successful ones
    /// when onlySuccessfull is set, and loads that attempt's face reference. It returns null if
    /// either is missing.
    /// </summary>
    private async Task<LoadedFaceReference?> loadLastCapturedFaceAsync(BioSession bioSession, bool onlySuccessfull = true, bool loadData = true)
    {
        var faceScanSession = await faceTecRepository.GetLastFaceTecFaceScanSessionAsync(bioSession, onlySuccessfull);
        if (faceScanSession == null)
        {
            return null;
        }

        // The session lookup and the attempt list apply the same success filter, and the newest
        // attempt by DateUtc wins.
        var faceAttempt = GetAttemptsDescendingByDateStartedAsync(faceScanSession, onlySuccessfull).FirstOrDefault();
        if (faceAttempt == null)
        {
            return null;
        }

        var faceReference = await loadCapturedFaceAsync(faceAttempt, loadData);
        // This strict check runs only when data was loaded for a successful capture. A missing
        // audit image or face map then raises LastFaceScanNotFound instead of returning partial
        // data.
        if (loadData && onlySuccessfull)
        {
            if (faceReference?.Image == null || faceReference.Image.Content.IsNullOrEmpty())
            {
                throw new ApiException(ErrorCodesV2.LastFaceScanNotFound, "Attempt audit trail image not found for enrollment");
            }
            if (faceReference.FaceTecFaceMapBytes.IsNullOrEmpty())
            {
                throw new ApiException(ErrorCodesV2.LastFaceScanNotFound, "FaceMap not found on storage data for enrollment");
            }
        }

        return faceReference;

    }

    /// <summary>
    /// Always returns a reference. When loadData is false, or no attempt data is found, only the
    /// origin session and attempt are filled.
    /// </summary>
    private async Task<LoadedFaceReference?> loadCapturedFaceAsync(FaceTecAttempt attempt, bool loadData = true)
    {
        var faceReference = new LoadedFaceReference
        {
            OriginFaceTecSession = attempt.Session,
            OriginFaceTecAttempt = attempt
        };

        if (loadData)
        {
            var attemptData = await getLiveness3dAttemptDataAsync(attempt);

            if (attemptData != null)
            {
                // The image stays null when there is no audit trail image. The face map bytes are
                // copied over as they are.
                faceReference.Image = attemptData.AuditTrailImage == null
                    ? null
                    : new BlobModel()
                    {
                        Content = attemptData.AuditTrailImage,
                        ContentType = FaceTecContentTypes.FaceTecLivenessAuditTrailImageContentType
                    };
                faceReference.FaceTecFaceMapBytes = attemptData.FaceMap;
            }
        }

        return faceReference;
    }

    /// <summary>
    /// Picks how to read an attempt's 3D liveness data. Example: version 0 with a legacy blob
    /// migrates; SDK 9 reads the V9 type; SDK 10 reads the V10 type; anything else gives null.
    /// </summary>
    private async Task<IFaceTecLiveness3dAttemptStorageData?> getLiveness3dAttemptDataAsync(
        FaceTecAttempt attempt)
    {
        if (!attempt.Session.Type.HasLiveness3d())
        {
            throw new InvalidOperationException();
        }

        // The legacy test comes first, so an SDK 9 attempt still at version 0 with a legacy blob
        // is migrated instead of read as V9 data.
        if (attempt.JsonStorageBlobVersion == 0 && attempt.HasLegacyRawResponseBlob)
        {
            return await tryMigrateLivenessAttemptBlobAsync(attempt.Id);
        }
        else if (attempt.Session.SdkMajorVersion == 9)
        {
            return await faceTecRepository.GetAttemptBlobAsync<FaceTecV9FaceScanAttemptStorageData>(attempt);
        }
        else if (attempt.Session.SdkMajorVersion == 10)
        {
            return await faceTecRepository.GetAttemptBlobAsync<FaceTecV10Liveness3dAttemptStorageData>(attempt);
        }

        return null;
    }

    public async Task<LoadedIdentificationDocumentReference?> LoadCapturedDocumentAsync(BioSession bioSession, bool onlySuccessfull)
    {
        // Throws unless the bio session's document provider is FaceTec.
        if (bioSession.IdentificationDocumentProvider != IdentificationDocumentProviders.FaceTec)
        {
            throw new InvalidOperationException();
        }

        var lastFaceTecSession = await faceTecRepository.GetLastFaceTecIdScanSessionAsync(bioSession, onlySuccessfull);

        if (lastFaceTecSession == null)
        {
            return null;
        }

        // onlySuccessfull also filters the attempts and decides whether a missing front image
        // throws.
        return await getFaceTecIdentificationDocumentDataAsync(lastFaceTecSession, onlySuccessfull);
    }

    /// <summary>
    /// Creates the FaceTec subject for an enrollment and registers its first face map. Neither is
    /// saved here. The caller's save runs both queued post-save actions: the subject relations,
    /// then the current face map.
    /// </summary>
    public async Task<FaceTecSubject> CreateFaceTecSubjectAsync(BioSubject bioSubject, FaceTecSession enrollment, byte[] faceMap, byte[]? auditTrailImage)
    {
        // This must run before the initializer, which copies
        // enrollment.Liveness3dMonthlyUserTransaction onto the subject.
        await faceTecRepository.LoadTransactionsAsync(enrollment);
        var subject = new FaceTecSubject
        {
            Id = combProvider.Create(),
            BioSubject = bioSubject,
            Enrollment = enrollment,
            DateUpdated = timeProvider.Now,
            CurrentLiveness3dMonthlyUserTransaction = enrollment.Liveness3dMonthlyUserTransaction
        };

        await faceTecRepository.AddAsync(subject);

        // Yes, we only add if success because we insert the relation on the DbContextSaveChanges postSaveChangesAction
        dbContext.AddPostSaveChangesAction(() =>
        {
            bioSubject.FaceTecSubject = subject;
            enrollment.EnrollmentSubject = subject;
            if (subject.CurrentLiveness3dMonthlyUserTransaction != null)
            {
                subject.CurrentLiveness3dMonthlyUserTransaction.FaceTecLiveness3dMonthlyUserSubject = subject;
            }
        });

        // The face map uses the enrollment's encryption key id and defaults its creation date to
        // now.
        await RegisterFaceMapAsync(faceMap, auditTrailImage, subject, enrollment.EncryptionKeyId);

        return subject;
    }


    /// <summary>
    /// Converts a scanned date field to a DateTimeOffset, using the format given by the field itself
    /// </summary>
    private DateTimeOffset? convertToDate(FaceTecScannedValuesGroupFieldModel? field)
    {
        // A missing field, or a blank value, gives null instead of an error.
        if (field == null || string.IsNullOrWhiteSpace(field.Value)) return null;

        // Ensure consistent casing with MM (note: in FaceTec idiomatic formats, mm is month, not minutes)
        var _dateFormat = field.UiFieldType?.Trim();
        // A date is parsed only when the field itself carries a format, and a field without one
        // gives null.
        if (string.IsNullOrEmpty(_dateFormat)) return null;

        // The replacement is case-sensitive, so "dd/mm/yyyy" becomes "dd/MM/yyyy" while an
        // existing "MM" is left alone.
        _dateFormat = _dateFormat.Replace("mm", "MM");

        // AssumeUniversal reads a value without an offset as UTC. Example: "05/03/1990" with
        // dd/MM/yyyy becomes 1990-03-05 00:00 UTC once converted back below.
        bool result = DateTime.TryParseExact(
                field.Value.Trim(),
                _dateFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeUniversal,
                out var finalDate);

        // A value that does not fit the format gives null, not an exception.
        return result
            ? new DateTimeOffset(finalDate).ToUniversalTime()
            : null;
    }

    private FaceTecScannedValuesGroupFieldModel? getKnownField(FaceTecScannedValuesGroupModel group, string key)
    {
        // Keys are compared case-sensitively. If a key appears more than once, the first field
        // wins. A missing key gives null.
        return group.Fields.FirstOrDefault(f => f.FieldKey == key);
    }

    private DateTimeOffset? getKnownDateField(FaceTecScannedValuesGroupModel group, string key)
    {
        return convertToDate(getKnownField(group, key));
    }

    private string? getKnownStringField(FaceTecScannedValuesGroupModel group, string key)
    {
        return getKnownField(group, key)?.Value;
    }

    /// <summary>
    /// Uses only the latest successful id-scan session, and returns null when there is none.
    /// </summary>
    public async Task<IdentificationDocumentFields?> GetIdScannedFieldsAsync(BioSession bioSession)
    {
        var faceTecSession = await faceTecRepository.GetLastFaceTecIdScanSessionAsync(bioSession, onlySuccessfull: true);
        return faceTecSession == null ? null : await GetIdScannedFieldsAsync(faceTecSession);
    }

    public async Task<IdentificationDocumentFields?> GetIdScannedFieldsAsync(FaceTecSession faceTecSession)
    {
        // Session types without an id scan have no document fields, so they throw.
        if (!faceTecSession.Type.HasIdScan())
        {
            throw new InvalidOperationException();
        }

        // The newest-first list holds only successful attempts. Chosen attempts are taken from the
        // session's full Attempts list, though, so a chosen attempt is included even when it was
        // not successful.
        var attempts = OrderIdScanAttemptsChosenFirst(faceTecSession,
            GetAttemptsDescendingByDateStartedAsync(faceTecSession, onlySuccessfull: true));

        // The possible-truncation flag is dropped here. It is only surfaced through the loaded
        // document reference.
        var (fields, _) = await resolveIdScannedFieldsAsync(attempts);
        return fields;
    }

    /// <summary>
    /// Resolves identification document fields for a FaceTec session. The chosen back attempt is tried first,
    /// then the chosen front attempt; otherwise the fields of the first attempt in <paramref name="attempts"/>
    /// that carries document data are returned.
    /// </summary>
    private async Task<(IdentificationDocumentFields? Fields, bool PossibleTruncation)> resolveIdScannedFieldsAsync(
        List<FaceTecAttempt> attempts)
    {
        // Takes the first chosen back attempt in the order given. Its data is read even when the
        // decision rules it out, because its MRZ is also used in the front branch.
        var chosenBack = attempts.FirstOrDefault(a => a.IsChosenForIdScan && a.IdScanDocumentSide == FaceTecIdScanDocumentSides.Back);
        IdentificationDocumentMrzData? chosenBackMrz = null;
        if (chosenBack != null)
        {
            var chosenData = await getIdScanAttemptStorageDataAsync(chosenBack);
            // When the blob is missing or has no DocumentData, both results are null and so is
            // chosenBackMrz.
            var (chosenAttemptFields, chosenDocData) = getIdScannedFields(chosenData);
            chosenBackMrz = parseBackMrz(chosenDocData);

            // When the back decision allows it, resolve the fields from the chosen back attempt and its MRZ.
            if (CanSourceFieldsFromBackDecision(chosenBack.IdScanDecision))
            {
                // If the resolver returns null, resolution falls through to the chosen front
                // attempt.
                var atomic = IdentificationDocumentFieldsResolver.Resolve(chosenAttemptFields, chosenBackMrz);
                if (atomic != null)
                {
                    // The truncation flag can only come from this branch. Every other return
                    // reports false.
                    return (atomic, chosenBackMrz?.PossibleNameTruncation ?? false);
                }
            }
        }

        // Otherwise use the chosen front attempt's fields, combined with the back MRZ if any.
        var chosenFront = attempts.FirstOrDefault(a => a.IsChosenForIdScan && a.IdScanDocumentSide == FaceTecIdScanDocumentSides.Front);
        // GetIdScanFieldsForAttemptAsync returns null for an attempt with no stored blob, which
        // moves on to the fallback loop.
        var overlayFields = chosenFront == null ? null : await GetIdScanFieldsForAttemptAsync(chosenFront);
        if (overlayFields != null)
        {
            // Once the front attempt has fields, this result is final, even if the resolver
            // returns null. The fallback loop is then not reached.
            return (IdentificationDocumentFieldsResolver.Resolve(overlayFields, chosenBackMrz), false);
        }

        // Fallback: first attempt, in the given order, that carries document data.
        foreach (var attempt in attempts)
        {
            // Blobs are read again here, including any already read for the chosen back attempt.
            var attemptData = await getIdScanAttemptStorageDataAsync(attempt);
            if (attemptData != null && !string.IsNullOrEmpty(attemptData.DocumentData))
            {
                var (fields, _) = getIdScannedFields(attemptData);
                return (fields, false);
            }
        }

        return (null, false);
    }

    // Builds the fields purely from a single attempt's DocumentData, also returning the parsed document data.
    private (IdentificationDocumentFields? Fields, FaceTecDocumentData? DocData) getIdScannedFields(IFaceTecIdScanAttemptStorageData? attemptData)
    {
        if (attemptData == null || string.IsNullOrEmpty(attemptData.DocumentData))
        {
            return (null, null);
        }

        var fields = new IdentificationDocumentFields();
        var docData = JsonConvert.DeserializeObject<FaceTecDocumentData>(attemptData.DocumentData)!;
        fields.DocumentCountry = docData.TemplateInfo?.DocumentCountry;
        fields.DocumentType = docData.TemplateInfo?.TemplateType;

        // Without scanned groups, only the document country and type are set.
        var idInfoGroup = docData.ScannedValues?.Groups?.FirstOrDefault(g => g.GroupKey == "idInfo");
        var userInfoGroup = docData.ScannedValues?.Groups?.FirstOrDefault(g => g.GroupKey == "userInfo");

        if (userInfoGroup != null)
        {
            fields.FullName = getKnownStringField(userInfoGroup, "fullName");
            fields.FirstName = getKnownStringField(userInfoGroup, "firstName");
            fields.LastName = getKnownStringField(userInfoGroup, "lastName");
            fields.DateOfBirth = getKnownDateField(userInfoGroup, "dateOfBirth");
        }

        if (idInfoGroup != null)
        {
            fields.Cpf = getKnownStringField(idInfoGroup, "cpfNumber");
            fields.DateOfIssue = getKnownDateField(idInfoGroup, "dateOfIssue");
            fields.DateOfExpiration = getKnownDateField(idInfoGroup, "dateOfExpiration");
            fields.IdNumber = getKnownStringField(idInfoGroup, "idNumber");
            fields.IdNumber2 = getKnownStringField(idInfoGroup, "idNumber2");
        }

        return (fields, docData);
    }

    /// <summary>
    /// Pulls the three machine-readable zone lines out of an id-scan attempt's <see cref="FaceTecDocumentData"/>.
    /// Returns null when none of the lines are present.
    /// </summary>
    private (string? Line1, string? Line2, string? Line3)? extractRawMrzLines(FaceTecDocumentData? documentData)
    {
        // The MRZ lines live in the idInfo group. Without that group there is no MRZ.
        var idInfoGroup = documentData?.ScannedValues?.Groups?.FirstOrDefault(g => g.GroupKey == "idInfo");
        if (idInfoGroup == null)
        {
            return null;
        }

        var line1 = getKnownStringField(idInfoGroup, "mrzLine1");
        var line2 = getKnownStringField(idInfoGroup, "mrzLine2");
        var line3 = getKnownStringField(idInfoGroup, "mrzLine3");

        return string.IsNullOrWhiteSpace(line1) && string.IsNullOrWhiteSpace(line2) && string.IsNullOrWhiteSpace(line3)
            ? null
            : (line1, line2, line3);
    }

    /// <summary>
    /// Builds the scanned fields from an id-scan attempt's stored data.
    /// </summary>
    public IdentificationDocumentFields? GetIdScanFields(IFaceTecIdScanAttemptStorageData? attemptData)
    {
        // Same parsing as the resolver uses, minus the parsed document data.
        return getIdScannedFields(attemptData).Fields;
    }

    /// <summary>
    /// Parses the machine-readable zone of a stored id-scan attempt as a TD1 document, using the current
    /// date as reference. Returns null when no MRZ line is present.
    /// </summary>
    public IdentificationDocumentMrzData? GetBackMrz(IFaceTecIdScanAttemptStorageData? attemptData)
    {
        // The MRZ is parsed from the same deserialized document data the fields come from.
        var (_, mrzDocData) = getIdScannedFields(attemptData);
        return parseBackMrz(mrzDocData);
    }

    private IdentificationDocumentMrzData? parseBackMrz(FaceTecDocumentData? documentData)
    {
        var rawMrz = extractRawMrzLines(documentData);
        // The current time from timeProvider is passed as the reference date. TryParse decides
        // what a failed parse returns.
        return rawMrz == null
            ? null
            : IdentificationDocumentMrzData.TryParse(IdentificationDocumentMrzFormats.TD1,
            rawMrz.Value.Line1, rawMrz.Value.Line2, rawMrz.Value.Line3, timeProvider.Now);
    }

    /// <summary>
    /// Returns the identification document fields created from the data of a single id-scan attempt,
    /// or null when the attempt has no stored data.
    /// </summary>
    public async Task<IdentificationDocumentFields?> GetIdScanFieldsForAttemptAsync(FaceTecAttempt? attempt)
    {
        // A version of 0 or less means no stored blob, so no storage read is made.
        if (attempt == null || attempt.JsonStorageBlobVersion <= 0)
        {
            return null;
        }

        var attemptData = await getIdScanAttemptStorageDataAsync(attempt);
        return GetIdScanFields(attemptData);
    }

    /// <summary>
    /// Walks the attempts in the given order and takes each of the front, back and face crops from
    /// the first attempt that has it non-empty. Crops can therefore come from different attempts.
    /// Fields are resolved separately over the same list.
    /// </summary>
    private async Task<LoadedIdentificationDocumentReference?> getFaceTecIdentificationDocumentDataAsync(FaceTecSession faceTecSession,
        List<FaceTecAttempt> attempts, bool requireFrontImage)
    {
        byte[]? frontImage = null;
        byte[]? backImage = null;
        byte[]? faceImage = null;

        FaceTecAttempt? frontImageAttempt = null;
        FaceTecAttempt? backImageAttempt = null;
        FaceTecAttempt? faceImageAttempt = null;

        // In practice this holds the data of the first attempt that returned any, because a null
        // read leaves it open for the next attempt. Example: [A has no blob, B has data] gives B.
        IFaceTecIdScanAttemptStorageData? lastAttemptData = null; // first attempt's data
        foreach (var attempt in attempts)
        {
            var attemptData = await getIdScanAttemptStorageDataAsync(attempt);
            if (lastAttemptData == null)
            {
                lastAttemptData = attemptData;
            }

            if (attemptData != null)
            {
                if (frontImage == null && !attemptData.PhotoIDFrontCrop.IsNullOrEmpty())
                {
                    frontImage = attemptData.PhotoIDFrontCrop;
                    frontImageAttempt = attempt;
                }
                if (backImage == null && !attemptData.PhotoIDBackCrop.IsNullOrEmpty())
                {
                    backImage = attemptData.PhotoIDBackCrop;
                    backImageAttempt = attempt;
                }
                if (faceImage == null && !attemptData.PhotoIDFaceCrop.IsNullOrEmpty())
                {
                    faceImage = attemptData.PhotoIDFaceCrop;
                    faceImageAttempt = attempt;
                }
                // The loop stops early only once all three crops are found. Otherwise every
                // attempt's blob is read.
                if (frontImage != null && backImage != null && faceImage != null)
                {
                    break;
                }
            }
        }

        // This is the only failure path, used when the caller requires a front image.
        if (frontImage == null && requireFrontImage)
        {
            throw new ApiException(ErrorCodesV2.DocumentScanNotFound, $"No front image found for document scan, faceTecSessionId = {faceTecSession.Id}");
        }

        // The raw document data comes from that first available attempt, whichever attempt ends up
        // supplying the resolved fields.
        var lastAttemptDocumentData = lastAttemptData == null ? null : getIdScannedFields(lastAttemptData).DocData;
        var (fields, possibleNameTruncationDetectedOnBackData) =
            await resolveIdScannedFieldsAsync(attempts);

        return new LoadedIdentificationDocumentReference
        {
            Front = frontImage == null ? null : new LoadedIdentificationDocumentPart
            {
                Blob = new BlobModel
                {
                    Content = frontImage,
                    ContentType = FaceTecContentTypes.FaceTecIdScanImagesContentType
                },
                OriginFaceTecAttempt = frontImageAttempt
            },
            FaceCrop = faceImage == null ? null : new LoadedIdentificationDocumentPart
            {
                Blob = new BlobModel
                {
                    Content = faceImage,
                    ContentType = FaceTecContentTypes.FaceTecIdScanImagesContentType
                },
                OriginFaceTecAttempt = faceImageAttempt
            },
            Back = backImage == null ? null : new LoadedIdentificationDocumentPart
            {
                Blob = new BlobModel
                {
                    Content = backImage,
                    ContentType = FaceTecContentTypes.FaceTecIdScanImagesContentType
                },
                OriginFaceTecAttempt = backImageAttempt
            },
            OriginFaceTecSession = faceTecSession,
            Fields = fields,
            PossibleTruncationDetectedOnBackData = possibleNameTruncationDetectedOnBackData,
            FaceTecDocumentData = lastAttemptDocumentData
        }; ;
    }

    private async Task<IFaceTecIdScanAttemptStorageData?> getIdScanAttemptStorageDataAsync(FaceTecAttempt attempt)
    {
        // Four storage shapes exist: SDK 9 or 10, each split into Match3d2d and plain id scan. Any
        // other SDK version gives null.
        bool isMatch3d2dSession = attempt.Session.Type == FaceTecSessionTypes.IdScanMatch3d2d;
        if (attempt.Session.SdkMajorVersion == 9)
        {
            return isMatch3d2dSession
        ? await faceTecRepository.GetAttemptBlobAsync<FaceTecv9Match3d2dIdScanAttemptStorageData>(attempt)
        : await faceTecRepository.GetAttemptBlobAsync<FaceTecV9IdScanAttemptStorageData>(attempt);
        }
        else if (attempt.Session.SdkMajorVersion == 10)
        {
            return isMatch3d2dSession
                ? await faceTecRepository.GetAttemptBlobAsync<FaceTecV10IdScanMatch3d2dAttemptStorageData>(attempt)
                : await faceTecRepository.GetAttemptBlobAsync<FaceTecV10IdScanAttemptStorageData>(attempt);
        }

        return null;
    }

    /// <summary>
    /// The attempt order is chosen-first, then newest first, and the success filter also sets
    /// requireFrontImage. So a successful-only load with no front crop throws DocumentScanNotFound.
    /// </summary>
    private async Task<LoadedIdentificationDocumentReference?> getFaceTecIdentificationDocumentDataAsync(FaceTecSession faceTecSession, bool onlySuccessfull)
    {
        var attempts = OrderIdScanAttemptsChosenFirst(faceTecSession,
            GetAttemptsDescendingByDateStartedAsync(faceTecSession, onlySuccessfull));

        var data = await getFaceTecIdentificationDocumentDataAsync(faceTecSession, attempts, onlySuccessfull);
        // Runs after the merge, so it sees which attempt each crop actually came from.
        logIdScanCropsNotFromChosenAttempt(faceTecSession, data);

        return data;
    }

    // Crops are merged independently, so the final document can carry crops from an attempt other than
    // the one chosen for the scan. Log when the crop's source differs from the chosen attempt.
    private void logIdScanCropsNotFromChosenAttempt(FaceTecSession faceTecSession, LoadedIdentificationDocumentReference? document)
    {
        foreach (var side in new[] { FaceTecIdScanDocumentSides.Front, FaceTecIdScanDocumentSides.Back })
        {
            // A session with a null Attempts list, or no chosen attempt for this side, logs
            // nothing. The face crop is not checked.
            var chosenAttempt = faceTecSession.Attempts?.Find(attempt => attempt.IsChosenForIdScan && attempt.IdScanDocumentSide == side);
            var crop = side == FaceTecIdScanDocumentSides.Front ? document?.Front : document?.Back;
            var sourceAttempt = crop?.OriginFaceTecAttempt;

            if (chosenAttempt != null && sourceAttempt != null && sourceAttempt.Id != chosenAttempt.Id)
            {
                logger.LogInformation("Id-scan {Side} crop came from FaceTecAttempt {CropAttemptId} instead of the chosen {ChosenAttemptId}. FaceTecSession: {FaceTecSessionId}",
                    side, sourceAttempt.Id, chosenAttempt.Id, faceTecSession.Id);
            }
        }
    }

    /// <summary>
    /// Puts the session's chosen attempts first, fronts before backs, because OrderBy puts false
    /// before true. The remaining attempts follow in the order given. Example: chosen back B,
    /// chosen front F, others [N1, N2] gives [F, B, N1, N2].
    /// </summary>
    public static List<FaceTecAttempt> OrderIdScanAttemptsChosenFirst(FaceTecSession faceTecSession, List<FaceTecAttempt> attemptsNewestFirst)
    {
        var chosen = (faceTecSession.Attempts ?? new List<FaceTecAttempt>())
            .Where(attempt => attempt.IsChosenForIdScan)
            .OrderBy(attempt => attempt.IdScanDocumentSide == FaceTecIdScanDocumentSides.Back)
            .ToList();

        if (chosen.Count == 0)
        {
            return attemptsNewestFirst;  // guard: chosen flag missing or nothing chosen
        }

        var result = new List<FaceTecAttempt>();
        result.AddRange(chosen);
        // Chosen attempts already placed are skipped, so none appears twice even if it is also in
        // the newest-first list.
        result.AddRange(attemptsNewestFirst.Where(attempt => !chosen.Contains(attempt)));
        return result;
    }

    /// <summary>
    /// Synchronous. It filters to successful attempts when the flag is set and sorts by DateUtc,
    /// newest first.
    /// </summary>
    public List<FaceTecAttempt> GetAttemptsDescendingByDateStartedAsync(FaceTecSession session, bool onlySuccessfull)
    {
        return session.Attempts
            .Where(fta => !onlySuccessfull || fta.Success)
            .OrderByDescending(fta => fta.DateUtc)
            .ToList();
    }

    public async Task<BlobModel?> GetCapturedDocumentPartAsync(FaceTecAttempt attempt, IdentificationDocumentParts part)
    {
        // A document file is not an image part, so it is rejected before anything else is checked.
        if (part == IdentificationDocumentParts.File)
        {
            throw new NotSupportedException();
        }

        // Version 0 returns null before the session type is checked, so an attempt without a blob
        // never throws NotSupportedException here.
        if (attempt.JsonStorageBlobVersion == 0)
        {
            return null;
        }

        if (!attempt.Session.Type.HasIdScan())
        {
            throw new NotSupportedException();
        }

        var attemptData = await getIdScanAttemptStorageDataAsync(attempt);

        byte[] partBytes;
        switch (part)
        {
            case IdentificationDocumentParts.Front:
                // Example: an empty front crop with a tampering evidence front image returns that
                // evidence image instead. The face crop has no such fallback.
                partBytes = attemptData.PhotoIDFrontCrop.IsNullOrEmpty() ? attemptData.PhotoIDTamperingEvidenceFrontImage! : attemptData.PhotoIDFrontCrop;
                break;
            case IdentificationDocumentParts.Back:
                partBytes = attemptData.PhotoIDBackCrop.IsNullOrEmpty() ? attemptData.PhotoIDTamperingEvidenceBackImage! : attemptData.PhotoIDBackCrop;
                break;
            case IdentificationDocumentParts.FaceCrop:
                partBytes = attemptData.PhotoIDFaceCrop;
                break;
            default:
                throw new NotImplementedException();
        }

        // An empty part gives null instead of an empty blob.
        return partBytes.IsNullOrEmpty() ? null : new BlobModel
        {
            ContentType = FaceTecContentTypes.FaceTecIdScanImagesContentType,
            Content = partBytes
        };
    }

    /// <summary>
    /// Aggregates across all face-scan sessions of the bio session. Success is true if any one
    /// succeeded, and AttemptCount adds up the attempts of every session.
    /// </summary>
    public async Task<FaceLivenessSessionStatusInfo> GetFaceTecLiveness3dSessionStatusAsync(BioSession bioSession)
    {
        var faceTecSessionInfo = new FaceLivenessSessionStatusInfo
        {
            Provider = FaceLivenessProviders.FaceTecSDK
        };

        foreach (var faceTecSession in await faceTecRepository.GetFaceScanAttemptsAsync(bioSession))
        {
            if (faceTecSession.DateSucceeded.HasValue)
            {
                faceTecSessionInfo.Success = true;
            }

            faceTecSessionInfo.AttemptCount += faceTecSession.Attempts.Count;
        }

        return faceTecSessionInfo;
    }

    public async Task<IdentificationDocumentCaptureSessionInfo> GetFaceTecIdScanSessionStatusAsync(BioSession bioSession)
    {
        // Looks only at the latest successful id-scan session. With none found, Success and
        // AcceptedWithWaivedCriteria are false.
        var faceTecSession = await faceTecRepository.GetLastFaceTecIdScanSessionAsync(bioSession, onlySuccessfull: true);
        return new IdentificationDocumentCaptureSessionInfo
        {
            Success = faceTecSession?.DateSucceeded.HasValue == true,
            MatchedFace = WasFaceMatchedToDocument(bioSession.MatchFaceToDocumentMatchedLevel, bioSession.MatchFaceToDocumentMinLevel),
            MatchedFaceLevel = bioSession.MatchFaceToDocumentMatchedLevel,
            AcceptedWithWaivedCriteria = faceTecSession != null && WasIdScanAcceptedWithWaivedCriteria(faceTecSession)
        };
    }

    /// <summary>
    /// Computes whether the captured face matched the document's face, or <see langword="null"/> when no
    /// match level was recorded. Matched means the match level was at least
    /// <paramref name="matchFaceToDocumentMinLevel"/>; a null minimum level always counts as matched.
    /// </summary>
    public static bool? WasFaceMatchedToDocument(int? matchFaceToDocumentMatchedLevel, int? matchFaceToDocumentMinLevel)
    {
        if (matchFaceToDocumentMatchedLevel == null)
        {
            return null;
        }

        return matchFaceToDocumentMinLevel == null || matchFaceToDocumentMatchedLevel.Value >= matchFaceToDocumentMinLevel.Value;
    }

    /// <summary>
    /// False only when the back attempt's decision holds a back template matching validation that did not pass.
    /// A missing decision, or a decision without that validation, trusts the back data.
    /// </summary>
    public static bool CanSourceFieldsFromBackDecision(FaceTecIdScanDecisionMetadata? decision)
    {
        if (decision == null)
        {
            return true;
        }

        // Only the first validation for the back template matching step is looked at.
        var backMrzValidation = decision.Validations?.Find(v =>
            v.Step == FaceTecIdScanValidationSteps.BackTemplateMatching)?.Passed;
        // On a bool?, true or null both pass; only an explicit false blocks sourcing fields from
        // the back.
        return backMrzValidation != false;
    }

    /// <summary>
    /// True when at least one chosen attempt of the session skipped validation strategies to improve UX.
    /// </summary>
    public static bool WasIdScanAcceptedWithWaivedCriteria(FaceTecSession idScanSession)
    {
        // A null skipped-strategies list compares as false against 0, so only a non-empty list
        // counts.
        return idScanSession.Attempts.Any(a =>
            a.IsChosenForIdScan && a.IdScanDecision?.SkippedValidationStrategiesToImproveUX?.Count > 0);
    }

    /// <summary>
    /// Returns null when there is no successful id-scan session, or when neither chosen side
    /// carries a decision.
    /// </summary>
    public async Task<IdScanValidationReportData?> GetIdScanValidationReportDataAsync(BioSession bioSession)
    {
        var faceTecSession = await faceTecRepository.GetLastFaceTecIdScanSessionAsync(bioSession, onlySuccessfull: true);
        if (faceTecSession == null)
        {
            return null;
        }

        var front = buildChosenSideValidationReportData(faceTecSession, FaceTecIdScanDocumentSides.Front);
        var back = buildChosenSideValidationReportData(faceTecSession, FaceTecIdScanDocumentSides.Back);
        return (front == null && back == null) ? null
            : new IdScanValidationReportData { Front = front, Back = back };
    }

    private IdScanSideValidationReportData? buildChosenSideValidationReportData(
        FaceTecSession idScanSession, FaceTecIdScanDocumentSides side)
    {
        // Takes the first attempt chosen for this side. If there is none, or it has no decision,
        // that side is left out of the report.
        var decision = idScanSession.Attempts
            .Find(attempt => attempt.IsChosenForIdScan && attempt.IdScanDocumentSide == side)?.IdScanDecision;
        if (decision == null)
        {
            return null;
        }

        // The skipped strategies are turned into the validation steps they cover before the side
        // report is built.
        return FaceTecIdScanValidationService.BuildSideValidationReportData(decision,
            idScanValidationService.GetStepsCoveredBy(decision.SkippedValidationStrategiesToImproveUX));
    }

    /// <summary>
    /// Reads the document images and fields from one specific attempt only.
    /// Returns null if the attempt carries no id-scan data.
    /// </summary>
    public async Task<LoadedIdentificationDocumentReference?> GetCapturedDocumentPartsOnSingleAttemptAsync(FaceTecSession session, FaceTecAttempt attempt)
    {
        if (!attempt.Session.Type.HasIdScan() || attempt.JsonStorageBlobVersion == 0)
        {
            return null;
        }

        // Each part reads strictly from this attempt, so a missing image stays missing.
        return await getFaceTecIdentificationDocumentDataAsync(session, new List<FaceTecAttempt>(1) { attempt }, requireFrontImage: false);
    }

    /// <summary>
    /// Returns the raw id-scan attempt data for an attempt, or null if the attempt
    /// has no id-scan data (e.g. non-id-scan session or missing blob).
    /// </summary>
    public async Task<IFaceTecIdScanAttemptStorageData?> GetIdScanAttemptStorageDataAsync(FaceTecAttempt? attempt)
    {
        if (attempt == null || !attempt.Session.Type.HasIdScan() || attempt.JsonStorageBlobVersion == 0)
        {
            return null;
        }

        return await getIdScanAttemptStorageDataAsync(attempt);
    }
}
