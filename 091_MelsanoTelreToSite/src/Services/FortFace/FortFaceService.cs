/*
 * Runs face checks for a bio session against the FortFace provider and records each provider call
 * as a FortFaceSession entity. SDK liveness is a two-step flow: StartSdkLivenessSessionAsync
 * performs a handshake and keeps the protected session token, then ProcessSdkLivenessAsync reuses
 * that token to submit the capture, stores the response in blob storage and grades the attempt.
 * Backoffice flows (document face match and identity verification) open one handshake per action
 * and call the provider right away. Most methods only add or modify tracked entities;
 * ProcessFaceLivenessSessionRequestAsync, StartSdkLivenessSessionAsync and the attempt-limit
 * branch of StartFortFaceSdkLivenessAsync call SaveChangesAsync.
 */
using Melsano.Abstractions;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RT.Comb;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using System.Threading.Tasks;
using System;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FortFace.Storage;
using Melsano.TelreTo.Site.Services.Bio;
using System.Collections.Generic;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Processing;
using Rectangle = SixLabors.ImageSharp.Rectangle;

namespace Melsano.TelreTo.Site.Services.FortFace;

public class FortFaceService
{
    private readonly IOptions<BioConfig> bioConfig;
    private readonly IOptions<FortFaceConfig> config;
    private readonly ILogger<FortFaceService> logger;
    private readonly ICombProvider combProvider;
    private readonly ITimeProvider timeProvider;
    private readonly FortFaceRepository fortFaceRepository;
    private readonly FortFaceClient fortFaceClient;
    private readonly BioDataStorage bioDataStorage;
    private readonly BioSessionsRepository bioSessionsRepository;
    private readonly TransactionService transactionService;
    private readonly TransactionLimitingService transactionLimitingService;
    private readonly AppDbContext dbContext;
    /// <summary>
    /// Created on first use; the same purpose string is used to Protect the token in
    /// sdkHandshakeAsync and to Unprotect it in ProcessSdkLivenessAsync, so both sides must keep
    /// matching purposes or stored tokens become unreadable.
    /// </summary>
    private readonly Lazy<IDataProtector> dataProtector;

    public FortFaceService(IOptions<BioConfig> bioConfig,
        IOptions<FortFaceConfig> config, ILogger<FortFaceService> logger, ICombProvider combProvider,
        ITimeProvider timeProvider, IDataProtectionProvider dataProtectionProvider,
        FortFaceRepository fortFaceRepository, FortFaceClient fortFaceClient,
        BioDataStorage bioDataStorage, BioSessionsRepository bioSessionsRepository,
        TransactionService transactionService, TransactionLimitingService transactionLimitingService,
        AppDbContext dbContext)
    {
        this.bioConfig = bioConfig;
        this.config = config;
        this.logger = logger;
        this.combProvider = combProvider;
        this.timeProvider = timeProvider;
        this.fortFaceRepository = fortFaceRepository;
        this.fortFaceClient = fortFaceClient;
        this.bioDataStorage = bioDataStorage;
        this.bioSessionsRepository = bioSessionsRepository;
        this.transactionService = transactionService;
        this.transactionLimitingService = transactionLimitingService;
        this.dbContext = dbContext;
        this.dataProtector = new Lazy<IDataProtector>(() =>
            dataProtectionProvider.CreateProtector(DataProtectionPurposes.FortFaceTokenProvider));
    }

    /// <summary>
    /// Processes a capture through the regular sdk liveness endpoint and stores the resulting session data.
    /// </summary>
    public async Task<FortFaceSdkLivenessResult> ProcessSdkLivenessAsync(BioSession bioSession, FortFaceSdkLivenessRequest request, bool returnCapturedPhoto = false)
    {
        //Search for past successful sessions (so that we won't waste more FortFace transactions on a user who is "already successful").
        var fortFaceSessions = await fortFaceRepository.GetFortFaceLivenessSessionsAsync(bioSession);
        // A session with FaceSelfMatchSuccess still null counts as successful here; only an
        // explicit false lets a successful liveness be retried.
        if (fortFaceSessions.Any(fs => fs.Success && fs.FaceSelfMatchSuccess != false))
        {
            throw new System.InvalidOperationException();
        }

        // Search for original session
        var sessionOrigin = fortFaceSessions.OrderByDescending(session => session.DateStarted).FirstOrDefault();
        // The most recent session by DateStarted is the one opened by
        // StartSdkLivenessSessionAsync; it must still be open, so a second submission for the same
        // start is rejected once DateCompleted is set.
        if (sessionOrigin == null || sessionOrigin.BioSession.IsEnded || sessionOrigin.DateCompleted != null)
        {
            throw new System.InvalidOperationException();
        }

        // Points the navigation at the instance the caller passed, so later reads of the bio
        // session go through that object.
        sessionOrigin.BioSession = bioSession;


        // FortFace/sdk/liveness
        FortFaceServerSdkLivenessResponse sdkLivenessResponse = null;
        FortFaceSdkLivenessStorageData storageData = null;
        try
        {
            // Unprotect failures are not caught by the filter below and leave the method with the
            // session unchanged.
            var clearSessionToken = dataProtector.Value.Unprotect(sessionOrigin.ProtectedSessionToken);
            var fortFaceSdkLivenessRequest = new FortFaceServerSdkLivenessRequest
            {
                Data = request.Data,
                ExternalTransactionId = sessionOrigin.Id.ToString(),
                ExternalUserId = bioSession.SubjectIdentifier,
                ImgData = request.ImgData,
                Key = request.Key,
                ReturnPhoto = true
            };

            // ReturnPhoto is always requested because the stored ImageData is what
            // cropLivenessImageToFace later turns into the captured face.
            sdkLivenessResponse = await fortFaceClient.SdkLivenessAsync(clearSessionToken, fortFaceSdkLivenessRequest);
        }
        catch (FortFaceHttpException httpEx) when (httpEx.ResponseStatusCode == HttpStatusCode.Forbidden)
        {
            logger.LogWarning(EventIds.FortFaceForbidden, httpEx, "FortFace responded session {FortFaceSessionId} with forbidden (this usually indicates an attempt to spoof the camera feed), response body: {ResponseBody}", sessionOrigin.Id, httpEx.ResponseBody);
            // A forbidden reply leaves sdkLivenessResponse null, so nothing is stored, Success
            // ends false and no transaction is registered for this attempt.
            sessionOrigin.Forbidden = true;
        }


        //store liveness checking data
        if (sdkLivenessResponse != null)
        {
            // ImageData arrives as base64 text and is decoded here; an empty string is kept as
            // null rather than an empty array.
            storageData = new FortFaceSdkLivenessStorageData
            {
                Api = sdkLivenessResponse.Api,
                ImageHash = sdkLivenessResponse.Hash,
                ImageData = string.IsNullOrEmpty(sdkLivenessResponse.ImageData)
                    ? null
                    : Convert.FromBase64String(sdkLivenessResponse.ImageData),
                Photo = sdkLivenessResponse.Photo,
                Sdk = sdkLivenessResponse.Sdk
            };
            // Writes the blob and sets JsonStorageBlobVersion; the version is what later loaders
            // check before reading the blob.
            await storeSessionDataAsync(sessionOrigin, storageData);
        }

        // A missing Occlusion value counts as no occlusion, so only an explicit true marks the
        // face as covered.
        bool hasOcclusion = sdkLivenessResponse?.Photo?.FaceOcclusion?.Occlusion.GetValueOrDefault() == true;
        // Liveness alone is not enough: without returned image data there is nothing to crop or
        // keep, so the attempt is not live.
        bool isLive = sdkLivenessResponse?.Photo?.Liveness?.Value == true &&
                      !string.IsNullOrEmpty(sdkLivenessResponse.ImageData);

        //check if hash is correct (for logging purposes, we don't fail the transaction if the hash is incorrect)
        if (isLive)
        {
            // Hashes the base64 text as received, not the decoded bytes, using the string overload
            // of HashImageData.
            var expectedHash = HashImageData(sdkLivenessResponse.ImageData);
            if (!expectedHash.Equals(sdkLivenessResponse.Hash))
            {
                // A mismatch only logs; Success is still decided by liveness and occlusion.
                logger.LogWarning("Hash mismatch");
            }
        }

        // Update the fortface session object
        sessionOrigin.FaceOcclusionDetected = hasOcclusion;
        // Success requires both a live result and no occlusion; a live face with occlusion is
        // stored but graded as failed.
        sessionOrigin.Success = !hasOcclusion && isLive;
        // Setting DateCompleted closes this session, so the check above rejects any further
        // submission against it.
        sessionOrigin.DateCompleted = timeProvider.Now;

        // Forbidden attempts are excluded from transaction registration; every other attempt
        // registers one, successful or not.
        if (!sessionOrigin.Forbidden)
        {
            // The transaction is attached to the entity but not saved here; the caller's
            // SaveChangesAsync persists it.
            sessionOrigin.Transaction = transactionService.RegisterFortFaceLiveness(sessionOrigin.Success);
        }

        // When occlusion is detected without a reason, Object is reported. CapturedFace is only
        // built on success, which implies a response was received and storageData is set, so the
        // crop always has stored data to work from.
        FortFaceSdkLivenessResult result = new()
        {
            Response = new FortFaceSdkLivenessResponse { Success = sessionOrigin.Success, FaceOcclusion = hasOcclusion ? sdkLivenessResponse.Photo.FaceOcclusion.Reason ?? FortFaceFaceOcclusionReasons.Object : null },
            CapturedFace = returnCapturedPhoto && sessionOrigin.Success ? new LoadedFaceReference
            {
                OriginFortFaceSession = sessionOrigin,
                Image = cropLivenessImageToFace(storageData)
            } : null,
            Session = sessionOrigin
        };

        return result;
    }

    /// <summary>
    /// Entry point after attempt limits have been checked; refuses to open a new session once a
    /// successful one exists, with the same rule as ProcessSdkLivenessAsync.
    /// </summary>
    public async Task<FortFaceStartSessionResponse> StartSdkLivenessSessionAsync(BioSession bioSession, string deviceRequestInfo)
    {
        var fortFaceSessions = await fortFaceRepository.GetFortFaceLivenessSessionsAsync(bioSession);
        if (fortFaceSessions.Any(
            fs =>
                fs.Success &&
                fs.FaceSelfMatchSuccess != false))
        {
            throw new System.InvalidOperationException();
        }

        //Open a session in TelreTo
        FortFaceSession session = new()
        {
            Id = combProvider.Create(),
            Context = FortFaceContexts.Sdk,
            Action = FortFaceActions.Liveness,
            BioSessionId = bioSession.Id,
            BioSession = bioSession
        };

        // The handshake runs before the session is added, so a failed handshake leaves no entity
        // or database row behind.
        string handshakeSessionKey;
        try
        {
            handshakeSessionKey =
                await sdkHandshakeAsync(session, deviceRequestInfo);
        }
        catch (Exception handshakeEx) when (handshakeEx is not ApiException)
        {
            // ApiException from the handshake (such as an invalid response) passes through
            // unchanged; any other error is wrapped as a bad provider response.
            throw new ApiException(ErrorCodesV2.BadProviderResponse, "Error while processing handshake", handshakeEx);
        }

        await fortFaceRepository.AddAsync(session);
        // Persists the session, including the protected token, so ProcessSdkLivenessAsync can find
        // it on the next request.
        await dbContext.SaveChangesAsync();

        // The client receives the provider session id and key; the session token stays server-side
        // in protected form.
        return new FortFaceStartSessionResponse
        {
            SessionId = session.ProviderSessionId,
            SessionKey = handshakeSessionKey
        };
    }

    /// <summary>
    /// Sends a second-leg handshake request to FortFace to start the liveness session (needed for sdk contexts).
    /// </summary>
    private async Task<string> sdkHandshakeAsync(FortFaceSession session, string deviceRequestInfo)
    {
        //If it fails, an exception will be raised (caught up by our Exception Handler)
        FortFaceServerHandshakeResponse handshakeResponse = await fortFaceClient.SdkHandshakeAsync(new FortFaceServerHandshakeRequest
        {
            Action = session.Action,
            AccountName = config.Value.AccountName,
            GalleryId = config.Value.GalleryId,
            DeviceRequestInfo = deviceRequestInfo,
            ExternalTransactionId = session.Id.ToString()
        });

        // All three values are needed: the id identifies the session to the client, the token
        // authorises the later liveness call and the key goes back to the device.
        var invalidHandshake = handshakeResponse == null ||
                               string.IsNullOrEmpty(handshakeResponse.SessionToken) ||
                               string.IsNullOrEmpty(handshakeResponse.SessionId) ||
                               string.IsNullOrEmpty(handshakeResponse.SessionKey);
        if (invalidHandshake)
        {
            throw new ApiException(ErrorCodesV2.BadProviderResponse, "Invalid server handshake response.");
        }

        session.ProviderSessionId = handshakeResponse.SessionId;
        // Only the protected form of the token is kept on the entity.
        session.ProtectedSessionToken = dataProtector.Value.Protect(handshakeResponse.SessionToken);
        // DateStarted is set here because it orders sessions when ProcessSdkLivenessAsync picks
        // the latest one.
        session.DateStarted = timeProvider.Now;

        return handshakeResponse.SessionKey;
    }

    /// <summary>
    /// Backoffice variant: asks for a single-use session (Quantity 1) and returns the token in
    /// clear for an immediate call, without storing it on the entity.
    /// </summary>
    private async Task<string> backofficeHandshakeAsync(FortFaceSession session)
    {
        var handshakeResponse = await fortFaceClient.BackofficeHandshakeAsync(new FortFaceServerBackofficeHandshakeRequest
        {
            Action = session.Action,
            AccountName = config.Value.AccountName,
            GalleryId = config.Value.GalleryId,
            Quantity = 1
        });
        // Unlike the SDK handshake no session key is required, because no device takes part.
        if (handshakeResponse == null ||
                string.IsNullOrEmpty(handshakeResponse.SessionToken) ||
                string.IsNullOrEmpty(handshakeResponse.SessionId))
        {
            throw new ApiException(ErrorCodesV2.BadProviderResponse, "Invalid server handshake response.");
        }

        session.ProviderSessionId = handshakeResponse.SessionId;
        // Overwrites the DateStarted the callers already set, so it reflects the time the
        // handshake returned.
        session.DateStarted = timeProvider.Now;


        return handshakeResponse.SessionToken;
    }

    /// <summary>
    /// Data is keyed by the FortFace session id in the FortFaceSessions folder; the version is
    /// recorded only after the put returns, so a failed upload leaves JsonStorageBlobVersion at its
    /// previous value, 0 for a new session.
    /// </summary>
    private async Task storeSessionDataAsync<T>(FortFaceSession session, T data)
        where T : IVersionedJsonStorageData
    {
        await bioDataStorage.PutAsJsonAsync(BlobStorageFolders.FortFaceSessions, session.Id, data);
        session.JsonStorageBlobVersion = data.GetVersion();
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of the given text, so base64 input is hashed as text, not as the
    /// image bytes it encodes.
    /// </summary>
    public static byte[] HashImageData(string data)
    {
        return Util.CreateFortFaceHasher().ComputeHash(Encoding.UTF8.GetBytes(data));
    }

    public static byte[] HashImageData(byte[] data)
    {
        // Byte overload for callers that already hold raw data; the hasher comes from
        // Util.CreateFortFaceHasher in both overloads.
        return Util.CreateFortFaceHasher().ComputeHash(data);
    }

    /// <summary>
    /// Runs three backoffice sessions in order, enroll the face, match the document against it,
    /// then delete the enrollment, all under one temporary external user id. Results go onto
    /// bioSession; nothing is saved here.
    /// </summary>
    public async Task ProcessDocumentFaceMatchAsync(BioIdentificationDocumentFaceMatchingSession bioSession, BlobModel Face, BlobModel Document)
    {
        // image match
        FortFaceSession enrollSession = new()
        {
            Id = combProvider.Create(),
            Context = FortFaceContexts.FaceMatching,
            Action = FortFaceActions.Enroll,
            BioSessionId = bioSession.Id,
            BioSession = bioSession,
            DateStarted = timeProvider.Now
        };
        // The handshake happens before AddAsync, so a handshake failure throws without tracking
        // the session.
        var enrollSessionToken = await backofficeHandshakeAsync(enrollSession);
        await fortFaceRepository.AddAsync(enrollSession);

        // The enrollment is keyed to this enroll session's id, so concurrent matches for the same
        // subject do not share an enrollment.
        var temporaryEnrollmentId = $"Temp_{enrollSession.Id}";
        FortFaceServerBackofficeEnrollResponse enrollResponse = null;

        try
        {
            // FortFace/backoffice/enroll
            enrollResponse = await fortFaceClient.BackofficeEnrollAsync(enrollSessionToken, new FortFaceServerBackofficeEnrollRequest() { ExternalUserId = temporaryEnrollmentId, ImgData = Face.Content });
            // Only a BadRequest is treated as a face problem; any other provider error propagates
            // out of the method.
            enrollSession.Success = true;
        }
        catch (FortFaceHttpException ex) when (ex.ResponseStatusCode == HttpStatusCode.BadRequest)
        {
            logger.LogError(ex, "Error occured on FortFace Backoffice Enroll");
            bioSession.Failure = DocumentFaceMatchingFailures.FaceNotDetected;
        }

        enrollSession.DateCompleted = timeProvider.Now;

        // Without an enrollment the document and delete steps are skipped, leaving Failure as
        // FaceNotDetected.
        if (!enrollSession.Success)
            return;

        // document match
        FortFaceSession documentSession = new()
        {
            Id = combProvider.Create(),
            Context = FortFaceContexts.FaceMatching,
            Action = FortFaceActions.Document,
            BioSessionId = bioSession.Id,
            BioSession = bioSession,
            DateStarted = timeProvider.Now
        };

        var documentSessionToken = await backofficeHandshakeAsync(documentSession);
        await fortFaceRepository.AddAsync(documentSession);

        FortFaceServerBackofficeDocumentResponse documentResponse = null;
        try
        {
            // FortFace/backoffice/document
            documentResponse = await fortFaceClient.BackofficeDocumentAsync(documentSessionToken, new FortFaceServerBackofficeDocumentRequest() { ExternalUserId = temporaryEnrollmentId, ImgData = Document.Content });
            documentSession.Success = true;

            // Success is set before the match level is read, so an error reading it still leaves
            // the document session marked successful.
            bioSession.ResultMatchLevel = documentResponse.Providers.Identify.MatchLevel.Value;
        }
        catch (FortFaceHttpException ex) when (ex.ResponseStatusCode == HttpStatusCode.BadRequest)
        {
            logger.LogError(ex, "Error occurred on fort face backoffice document");
            // A rejected document is recorded as DocumentNotRecognized, and the flow still
            // continues to remove the enrollment.
            bioSession.Failure = DocumentFaceMatchingFailures.DocumentNotRecognized;
        }

        documentSession.DateCompleted = timeProvider.Now;

        // delete image match
        FortFaceSession deleteSession = new FortFaceSession
        {
            Id = combProvider.Create(),
            Context = FortFaceContexts.FaceMatching,
            Action = FortFaceActions.DeleteEnroll,
            BioSessionId = bioSession.Id,
            BioSession = bioSession,
            DateStarted = timeProvider.Now
        };
        // The delete step runs whenever enrollment succeeded, whether or not the document match
        // did.
        var deleteSessionToken = await backofficeHandshakeAsync(deleteSession);
        await fortFaceRepository.AddAsync(deleteSession);

        try
        {
            //Call api
            var deleteResponse = await fortFaceClient.BackofficeDeleteEnrollAsync(deleteSessionToken, new FortFaceServerBackofficeEnrollDeleteRequest
            {
                ExternalUserId = temporaryEnrollmentId
            });
            deleteSession.Success = true;
            // DateCompleted is only set on success here; a failed delete leaves the session
            // without a completion time.
            deleteSession.DateCompleted = timeProvider.Now;
        }
        catch (Exception deleteex)
        {
            // Delete errors of any kind are logged and swallowed, so the match result already
            // written to bioSession is kept.
            logger.LogError(deleteex, "Error occured on FortFace Backoffice Enrollment Delete");
        }
    }

    /// <summary>
    /// Processes the face comparison between stored session image and given image
    /// Adds a new FortFaceSession entity to store the results of the identity verification.
    /// </summary>
    public async Task<FortFaceSession> ProcessFaceIdentityVerificationAsync<T>(T session, BlobModel rawFaceImage)
        where T : BioSession, IFaceIdentityVerificationSession
    {
        // Checked before any provider call or storage so a reached limit throws without creating
        // sessions or blobs.
        await transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.FaceIdentityVerification);

        // FORTFACE IDENTITY VERIFICATION REQUIRES CPF. THIS VALIDATION IS TO PREVENT CRASHING A FUTURE BACKOFFICE CAPTURE
        if (!Util.IsValidCpfExact(session.SubjectIdentifier))
            throw new System.InvalidOperationException();

        //image may require preparing
        var preparedImage =
            IdentityVerificationFaceImagePreparer.PrepareForFortFaceFaceValidation(rawFaceImage);

        // The image is prepared before the handshake, so a preparation error throws before any
        // provider session is opened.
        FortFaceSession captureSession = new()
        {
            Id = combProvider.Create(),
            Context = FortFaceContexts.FaceMatching,
            Action = FortFaceActions.Capture,
            BioSessionId = session.Id,
            BioSession = session,
            DateStarted = timeProvider.Now
        };
        // The backoffice token is used once for the capture call below and is not kept.
        var captureSessionToken = await backofficeHandshakeAsync(captureSession);

        var preparedFaceRef = await bioSessionsRepository.StoreDataBlobV1Async(
            session, BioSessionDataBlobTypes.IdentityVerificationPreparedFace, preparedImage.Content, preparedImage.ContentType);
        // The prepared image is stored and linked before the provider call, so it is kept even if
        // the capture fails.
        captureSession.PreparedFaceIdentityVerificationImage = preparedFaceRef;

        // The session is tracked before the call so a failed capture still leaves a row once the
        // caller saves.
        await fortFaceRepository.AddAsync(captureSession);

        try
        {
            // FortFace/backoffice/capture
            var captureSessionResponse = await fortFaceClient.BackofficeCaptureAsync(captureSessionToken, new FortFaceServerBackofficeCaptureRequest()
            {
                ExternalUserId = captureSession.Id.ToString(),
                Document = session.SubjectIdentifier,
                ImgData = preparedImage.Content
            });

            // Response providers are stored as blob data before Success is set; a storage failure
            // leaves Success false.
            await this.storeSessionDataAsync(captureSession, new FortFaceBackofficeCaptureSessionStorageData
            {
                Providers = captureSessionResponse.Providers,
            });
            captureSession.Success = true;
            captureSession.IdentityRank = captureSessionResponse.Providers.Identity.Rank;
        }
        finally
        {
            // DateCompleted is recorded even when the capture throws, but the exception then skips
            // the transaction registration below.
            captureSession.DateCompleted = timeProvider.Now;
        }

        // log transaction
        captureSession.Transaction = transactionService.RegisterFortFaceCapture(captureSession.Success);

        // Returned still unsaved; the caller persists the session and its transaction.
        return captureSession;
    }

    /// <summary>
    /// Only the Liveness action is supported; any other action throws NotImplementedException.
    /// </summary>
    public async Task<bool> CheckFortFaceAttemptLimitReachedAsync(BioSession bioSession, FortFaceActions action)
    {
        // check if face liveness attempts were exceeded
        if (action == FortFaceActions.Liveness)
        {
            var fortFaceSessions = await fortFaceRepository.GetFortFaceLivenessSessionsAsync(bioSession);
            // Every recorded liveness session counts, successful or not. With a limit of 3, three
            // existing sessions return true and the next start is refused.
            if (fortFaceSessions.Count >= this.bioConfig.Value.FortFaceLivenessAttemptLimit)
            {
                return true;
            }

        }
        else
        {
            throw new NotImplementedException();
        }

        return false;
    }

    /// <summary>
    /// Returns the latest captured face by the Fortface provider (including data)
    /// </summary>
    public async Task<LoadedFaceReference> LoadLastCapturedFaceAsync(BioSession session, bool onlySuccessfull = true, bool loadAttemptData = true)
    {
        // JsonStorageBlobVersion 0 means no blob was stored, for example a forbidden attempt, so
        // such sessions yield null rather than an empty reference.
        var fortFaceSession = await fortFaceRepository.GetLastFortFaceLivenessSessionAsync(session, onlySuccessfull);
        if (fortFaceSession == null || fortFaceSession.JsonStorageBlobVersion == 0)
            return null;

        // With loadAttemptData false the reference carries only the session and Image stays null,
        // avoiding the blob read and crop.
        return new()
        {
            OriginFortFaceSession = fortFaceSession,
            Image = loadAttemptData && fortFaceSession != null
                ? await LoadLastCapturedFaceImageAsync(fortFaceSession)
                : null
        };
    }

    public async Task<BlobModel> LoadLastCapturedFaceImageAsync(FortFaceSession session)
    {
        // Only SDK liveness sessions hold FortFaceSdkLivenessStorageData, so other session kinds
        // are rejected.
        if (session.Action != FortFaceActions.Liveness || session.Context != FortFaceContexts.Sdk)
            throw new NotSupportedException();

        var sessionData = session.JsonStorageBlobVersion == 0 ? null :
            await fortFaceRepository.GetSessionDataAsync<FortFaceSdkLivenessStorageData>(session);

        // The stored photo is cropped and re-encoded on every load; the blob itself is never
        // changed.
        return sessionData == null ? null : cropLivenessImageToFace(sessionData);
    }

    /// <summary>
    /// Processes a liveness request of a FortFace liveness session and returns its response, including the occlusion result
    /// </summary>
    public async Task<FortFaceSdkLivenessResponse> ProcessFaceLivenessSessionRequestAsync(BioSession bioSession, FortFaceSdkLivenessRequest request)
    {
        // Only sessions set to use FortFace for liveness can submit captures here.
        if (bioSession is not IFaceLivenessSession faceLiveSession)
            throw new InvalidOperationException();

        if (faceLiveSession.FaceLivenessProvider != FaceLivenessProviders.FortFace)
            throw new InvalidOperationException();

        var result = await ProcessSdkLivenessAsync(bioSession, request);

        // One save persists every change made in ProcessSdkLivenessAsync: the completion fields,
        // the transaction and the blob version.
        await dbContext.SaveChangesAsync();
        return result.Response;
    }

    public async Task<FortFaceStartSessionResponse> StartFortFaceSdkLivenessAsync(BioApiSession bioApiSession, string deviceRequestInfo)
    {
        var bioSession = await bioSessionsRepository.GetRequiredByIdAsync(bioApiSession.SessionId);
        if (bioSession is not IFaceLivenessSession faceLiveSession)
            throw new InvalidOperationException();

        if (faceLiveSession.FaceLivenessProvider != FaceLivenessProviders.FortFace)
            throw new InvalidOperationException();

        // check attempt limits and invalidate if needed
        if (await this.CheckFortFaceAttemptLimitReachedAsync(bioSession, FortFaceActions.Liveness))
        {
            // Reaching the limit fails the whole bio session and saves it at once, then reports
            // this through BioSessionFailed instead of throwing.
            this.bioSessionsRepository.SetSessionFailed(bioSession, BioSessionAbortReasons.ExceededFortFaceLivenessAttempts);
            await this.dbContext.SaveChangesAsync();
            return new FortFaceStartSessionResponse() { BioSessionFailed = true };
        }

        // Under the limit, the start goes on through the success check and handshake in
        // StartSdkLivenessSessionAsync.
        return await this.StartSdkLivenessSessionAsync(bioSession, deviceRequestInfo);
    }

    public async Task<FaceLivenessSessionStatusInfo> GetFortFaceLivenessStatusAsync(BioSession bioSession)
    {
        // Sessions without face liveness throw, while liveness sessions using another provider or
        // none return null.
        if (bioSession is not IFaceLivenessSession livenessSession)
            throw new NotSupportedException();

        // has not the session been initiated?
        if (livenessSession.FaceLivenessProvider != FaceLivenessProviders.FortFace)
        {
            return null;
        }

        // The repository is queried twice. Success here counts any successful session, without the
        // FaceSelfMatchSuccess condition used when starting a session.
        return new FaceLivenessSessionStatusInfo
        {
            AttemptCount = (await fortFaceRepository.GetFortFaceLivenessSessionsAsync(bioSession)).Count,
            Provider = livenessSession.FaceLivenessProvider!.Value,
            Success = (await fortFaceRepository.GetFortFaceLivenessSessionsAsync(bioSession)).Any(fs => fs.Success)
        };
    }

    /// <summary>
    /// Produces a JPEG at most 720 pixels high. Images wider than the target ratio are
    /// center-cropped to it, and taller images are kept whole and scaled.
    /// </summary>
    private static BlobModel cropLivenessImageToFace(FortFaceSdkLivenessStorageData sessionData)
    {
        // target height / width ratio
        const double targetAspectRatio = 1.487603305785124;

        // analyse image aspect ratio to determine if image is horizontal or vertical
        Rectangle sourceRect;
        // Both target sizes are set inside the using block so the clone below can use them after
        // the branch.
        int targetWidth;
        int targetHeight;
        using (var image = Image.Load<SixLabors.ImageSharp.PixelFormats.Rgb24>(sessionData.ImageData))
        {
            // Height over width, compared against the target. A 1280x720 image gives 0.5625, below
            // the target, so it takes the crop branch.
            var imageRatio = (double)image.Height / image.Width;

            // our target maximum height
            // we dont need bigger images
            targetHeight = Math.Min(image.Height, 720);

            // image is wider than the target ratio?
            if (imageRatio < targetAspectRatio)
            {
                // crop the center area with the target ratio

                var targetImageSize = (int)(image.Height / targetAspectRatio);
                // Centers the crop. For 1280x720 the crop width is 484, so sourceX is (1280-484)/2
                // = 398 and the output is 484x720.
                var sourceX = (image.Width - targetImageSize) / 2;
                sourceRect = new Rectangle(sourceX, 0, targetImageSize, image.Height);

                // The width is taken from the capped height, so an image taller than 720 is
                // cropped and then scaled down with the same ratio.
                targetWidth = (int)(targetHeight / targetAspectRatio);
            }
            else
            {
                // Taller images are not cropped, so their output keeps the source ratio rather
                // than the target ratio.
                sourceRect = new Rectangle(0, 0, image.Width, image.Height);

                var scaleRatio = (double)targetHeight / image.Height;
                // For a 720x1280 image the scale is 720/1280 = 0.5625, giving a 405x720 output.
                targetWidth = (int)(image.Width * scaleRatio);
            }

            // process image
            using (var imgMem = new MemoryStream())
            {
                using (var processedImage = image.Clone(ctx =>
                {
                    // Crop runs before Resize so the resize sees only the chosen area; swapping
                    // them would scale the whole frame first.
                    ctx.Crop(sourceRect);
                    ctx.Resize(targetWidth, targetHeight);
                }))
                {
                    // store output
                    // try to use some compression to prevent heavy images
                    processedImage.Save(imgMem, new JpegEncoder { Quality = 95 });
                    // The bytes are copied out of the stream before it and the images are
                    // disposed.
                    var data = imgMem.ToArray();

                    return new BlobModel
                    {
                        ContentType = "image/jpeg",
                        Content = data
                    };
                }
            }
        }
    }
}
