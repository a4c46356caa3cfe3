/*
 * Manages liveness bio sessions. For most operations it looks at the session's face liveness
 * provider and hands the work to either the FaceTec or the FortFace service. An identification
 * document capture can be added as a second step. FinishSessionAsync decides whether the session
 * succeeded from the last successful face capture and the captured document, then stores a result
 * blob on success. Sensitive-data summaries come from that stored blob once it exists; before that
 * they are rebuilt from the provider records. Generic public overloads constrained to BioSession
 * and IFaceLivenessSession carry the logic, and the protected overrides forward to them with
 * BioLivenessSession as the type argument.
 */
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FortFace;
using Microsoft.EntityFrameworkCore;
using BioLivenessSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioLivenessSessionModel;
using IFaceLivenessSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.IFaceLivenessSessionModel;

namespace Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;

/// <summary>
/// Service that provides methods for manipulating Bio Liveness Sessions
/// </summary>
public class BioLivenessService : SpecializedBioSessionServiceBase<BioLivenessSession, BioLivenessSessionModel>
{
    private readonly ILogger<BioLivenessService> _logger;
    private readonly FaceTecService _faceTecService;
    private readonly FortFaceService _fortFaceService;
    private readonly BioSessionsRepository _sessionsRepository;
    private readonly BioIdentificationDocumentCaptureService _idcpService;
    private readonly ScopedModelConverter _scopedModelConverter;
    private readonly BioSensitiveDataService _sensitiveDataService;
    private readonly DocumentGenerator _documentGenerator;
    /// <summary>
    /// Used only in FinishSessionAsync, where it saves the status, failure and blob changes made
    /// during finishing.
    /// </summary>
    private readonly AppDbContext _dbContext;

    public BioLivenessService(
        ILogger<BioLivenessService> logger,
        FaceTecService faceTecService,
        FortFaceService fortFaceService,
        BioSessionsRepository bioSessionsRepository,
        BioIdentificationDocumentCaptureService bioIdcpService,
        ScopedModelConverter scopedModelConverter,
        BioSensitiveDataService bioSensitiveDataService,
        DocumentGenerator documentGenerator,
        AppDbContext dbContext
    )
    {
        _logger = logger;
        _faceTecService = faceTecService;
        _fortFaceService = fortFaceService;
        _sessionsRepository = bioSessionsRepository;
        _idcpService = bioIdcpService;
        _scopedModelConverter = scopedModelConverter;
        _sensitiveDataService = bioSensitiveDataService;
        _documentGenerator = documentGenerator;
        _dbContext = dbContext;
    }

    /// <summary>
    /// The checks run in order and the first match wins, so a missing face is reported before any
    /// document problem. The ??= keeps any failure reason set earlier. For example, a session with
    /// a document provider, a captured face and no captured document ends with EmptyDocument. The
    /// session.Failed branch only fills in a missing reason and does not call SetSessionFailed
    /// again.
    /// </summary>
    protected override async Task FinishSessionAsync(BioLivenessSession session, bool saveChanges = true)
    {
        // Passing true means only a successful capture counts, so a session whose only attempts
        // failed ends with EmptyFace.
        LoadedFaceReference? face = await LoadLastCapturedFaceFromSessionAsync(session, true);
        LoadedIdentificationDocumentReference? document = await _idcpService.LoadCapturedDocumentFromSessionAsync(session);

        // This is true both when no face was loaded and when a face was loaded without image data.
        if (face?.Image == null)
        {
            _sessionsRepository.SetSessionFailed(session);
            session.Failure ??= BioLivenessFailures.EmptyFace;
        }
        else if (session.IdentificationDocumentProvider.HasValue && document == null)
        {
            _sessionsRepository.SetSessionFailed(session);
            session.Failure ??= BioLivenessFailures.EmptyDocument;
        }
        else if (session.IdentificationDocumentProvider.HasValue && session.DocumentFaceMatchFailed)
        {
            _sessionsRepository.SetSessionFailed(session);
            session.Failure ??= BioLivenessFailures.DocumentFaceMatchFailureOnVerification;
        }
        else if (session.Failed)
        {
            session.Failure ??= BioLivenessFailures.UnknownFailure;
        }
        else
        {
            _sessionsRepository.SetSessionSucceeded(session);

            if (face != null || document != null)
            {
                // The blob is written only on the success path, and
                // GetSessionSensitiveDataSummaryAsync reads it later through ResultBlobVersion.
                await _sessionsRepository.StoreSessionResultBlobAsync(session, face, document);
            }
        }

        // Passing false lets a caller save these changes together with its own in a single
        // SaveChangesAsync.
        if (saveChanges)
        {
            await _dbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Loads the last captured face from the session, using the session's face liveness provider
    /// </summary>
    public async Task<LoadedFaceReference?> LoadLastCapturedFaceFromSessionAsync<T>(T session, bool onlySuccessfull = true) where T : BioSession, IFaceLivenessSession
    {
        // FaceTec is asked for loadData and FortFace for loadAttemptData, so the returned
        // reference carries the image that FinishSessionAsync checks. Any other provider throws
        // NotImplementedException.
        if (session.FaceLivenessProvider == FaceLivenessProviders.FaceTec)
        {
            return await _faceTecService.LoadLastCapturedFaceAsync(session, onlySuccessfull, loadData: true);
        }
        else if (session.FaceLivenessProvider == FaceLivenessProviders.FortFace)
        {
            return await _fortFaceService.LoadLastCapturedFaceAsync(session, onlySuccessfull, loadAttemptData: true);
        }
        else
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Forwards to the generic overload, so other session types that implement IFaceLivenessSession
    /// share this FortFace request handling.
    /// </summary>
    protected override Task<FortFaceSdkLivenessResponse> ProcessFortFaceCaptureAsync(BioLivenessSession session, FortFaceSdkLivenessRequest request)
        => ProcessFortFaceCaptureAsync<BioLivenessSession>(session, request);

    public Task<FortFaceSdkLivenessResponse> ProcessFortFaceCaptureAsync<T>(T session, FortFaceSdkLivenessRequest request) where T : BioSession, IFaceLivenessSession
    {
        return _fortFaceService.ProcessFaceLivenessSessionRequestAsync(session, request);
    }

    protected override async Task<BioLivenessSessionModel> ToModelAsync(BioLivenessSession session)
    {
        // The callback fills in the liveness and document capture fields on the model the
        // converter creates.
        return await _scopedModelConverter.ToModelAsync<BioLivenessSessionModel>(session, model =>
        {
            InitializeLivenessSessionModel(session, model);
            _idcpService.InitializeIdentificationDocumentCaptureSessionModel(session, model);
        });
    }

    public void InitializeLivenessSessionModel<TSession, TModel>(TSession session, TModel model)
        where TSession : IFaceLivenessSession
        where TModel : IFaceLivenessSessionModel
    {
        model.FaceLivenessProvider = session.FaceLivenessProvider;
    }

    /// <summary>
    /// Return the captured face data from any liveness method.
    /// </summary>
    /// <summary>
    /// The sensitive-data URL of the face last captured in the session, or null when none was.
    /// </summary>
    public async Task<string?> GetCapturedFaceImageUrlAsync<T>(T session) where T : BioSession, IFaceLivenessSession
        => (await GetLastCapturedFaceSensitiveDataFromLivenessSessionAsync(session))?.ImageUrl;

    /// <summary>
    /// Builds a ticket that points at the provider record holding the captured image (a FaceTec
    /// attempt or a FortFace session), then turns the ticket into a URL. The face is loaded with
    /// onlySuccessfull false and without data, so the latest capture is used even if it failed, and
    /// only its origin id is read. Any exception, including the one for an unknown provider, is
    /// logged and the method returns null.
    /// </summary>
    public async Task<BioSensitiveFaceDataModel?> GetLastCapturedFaceSensitiveDataFromLivenessSessionAsync<T>(T session)
        where T : BioSession, IFaceLivenessSession
    {
        try
        {
            BioSensitiveDataTicket? ticket = null;

            if (session.FaceLivenessProvider == FaceLivenessProviders.FaceTec)
            {
                var face = await _faceTecService.LoadLastCapturedFaceAsync(session, false, false);

                if (face?.OriginFaceTecAttempt?.Id != null)
                {
                    ticket = new()
                    {
                        SourceId = face.OriginFaceTecAttempt.Id,
                        SourceType = BioSensitiveDataSources.FaceTecAttempt,
                        Type = BioSensitiveDataTypes.CapturedFaceImage,
                    };
                }
            }
            else if (session.FaceLivenessProvider == FaceLivenessProviders.FortFace)
            {
                var face = await _fortFaceService.LoadLastCapturedFaceAsync(session, false, false);

                if (face?.OriginFortFaceSession?.Id != null)
                {
                    ticket = new()
                    {
                        SourceId = face.OriginFortFaceSession.Id,
                        SourceType = BioSensitiveDataSources.FortFaceSession,
                        Type = BioSensitiveDataTypes.CapturedFaceImage,
                    };
                }
            }
            else throw new NotImplementedException();

            // The ticket stays null when no capture was found or the capture has no origin id, and
            // then no model is returned.
            return ticket == null ? null : new()
            {
                ImageUrl = _sensitiveDataService.GetUrlFromTicket(ticket)
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred on GetLastCapturedFaceSensitiveDataFromLivenessSessionAsync for BioSession: {BioSessionId}", session.Id);
            return null;
        }
    }

    protected override Task<BioSessionSensitiveDataModel> GetSessionSensitiveDataSummaryAsync(BioLivenessSession session)
        => GetSessionSensitiveDataSummaryAsync<BioLivenessSession>(session);

    public async Task<BioSessionSensitiveDataModel> GetSessionSensitiveDataSummaryAsync<T>(T session) where T : BioSession, IFaceLivenessSession
    {
        // A positive ResultBlobVersion means the result blob written by FinishSessionAsync exists,
        // so both URLs come from that stored result instead of the live provider records. The
        // result data is fetched only when the session has a document provider.
        if (session.ResultBlobVersion > 0)
        {
            return new BioSessionSensitiveDataModel()
            {
                Face = new()
                {
                    ImageUrl = _sensitiveDataService.GetUrlFromResultData(session, BioSensitiveDataTypes.CapturedFaceImage)
                },
                Document = session.IdentificationDocumentProvider == null ? null
                    : _idcpService.GetSessionSensitiveDataFromResult(session, await _sessionsRepository.GetBioSessionResultDataAsync(session))
            };
        }
        else
        {
            // With no blob yet, the face and document data are rebuilt from the provider records
            // that exist now.
            return new BioSessionSensitiveDataModel()
            {
                Face = await GetLastCapturedFaceSensitiveDataFromLivenessSessionAsync(session),
                Document = await _idcpService.GetCapturedDocumentSensitiveDataFromSessionAsync(session)
            };
        }
    }

    /// <summary>
    /// Throws NotSupportedException for sessions that do not implement IFaceLivenessSession, and
    /// NotImplementedException for providers other than FaceTec and FortFace.
    /// </summary>
    public async Task<FaceLivenessSessionStatusInfo?> GetFaceLivenessSessionStatusInfoAsync(BioSession session)
    {
        if (session is not IFaceLivenessSession livenessSession)
        {
            throw new NotSupportedException();
        }

        var face = livenessSession.FaceLivenessProvider switch
        {
            FaceLivenessProviders.FaceTec => await _faceTecService.GetFaceTecLiveness3dSessionStatusAsync(session),
            FaceLivenessProviders.FortFace => await _fortFaceService.GetFortFaceLivenessStatusAsync(session),
            _ => throw new NotImplementedException()
        };

        return face;
    }

    /// <summary>
    /// Combines the face liveness status with the ID capture status into one model.
    /// </summary>
    public async Task<LivenessSessionStatusModel> GetLivenessSessionStatusAsync(BioSession session)
    {
        var face = await GetFaceLivenessSessionStatusInfoAsync(session);

        if (session.IdentificationDocumentProvider.HasValue)
        {
            // Only the FaceTec ID scan provider is supported for document capture. A session with
            // any other document provider throws before the model is built.
            if (session.IdentificationDocumentProvider.GetValueOrDefault() != IdentificationDocumentProviders.FaceTec_IdScan)
            {
                throw new NotImplementedException();
            }
        }

        return new()
        {
            SessionId = session.Id,
            Success = session.SuccessIfEnded,
            FaceLivenessStatus = face,
            IdCaptureStatus = await _faceTecService.GetFaceTecIdScanSessionStatusAsync(session),
            ResultDataAvailable = session.HasResultBlob
        };
    }

    /// <summary>
    /// Result data is read only when a result blob exists; otherwise the report is built with null
    /// ResultData and just the live status.
    /// </summary>
    protected override async Task GenerateResultReportAsync(BioLivenessSession session, Stream outStream, bool forceRegeneration)
    {
        var resultData = session.HasResultBlob ? await _sessionsRepository.GetBioSessionResultDataAsync(session) : null;

        LivenessResultReportData data = new()
        {
            BioLivenessSession = session,
            ResultData = resultData,
            LivenessStatus = await GetLivenessSessionStatusAsync(session)
        };
        await _documentGenerator.GenerateLivenessResultReportAsync(outStream, data);
    }

    protected override Task PrepareFaceTecLiveness3dRequestAsync(BioLivenessSession session, FaceTecSessionRequestProcessor context)
        => PrepareFaceTecLiveness3dRequestAsync<BioLivenessSession>(session, context);

    protected override Task PrepareFaceTecIdScanRequestAsync(BioLivenessSession session, FaceTecSessionRequestProcessor context)
        => PrepareFaceTecIdScanRequestAsync<BioLivenessSession>(session, context);

    protected override Task<FaceTecV10SdkActions> GetNextLiveness3dSdkActionAsync(BioLivenessSession session)
        => GetNextLiveness3dSdkActionAsync<BioLivenessSession>(session);

    protected override Task<FaceTecV10SdkActions> GetNextIdScanSdkActionAsync(BioLivenessSession session)
        => GetNextIdScanSdkActionAsync<BioLivenessSession>(session);

    /// <summary>
    /// Only checks that the processor is handling a Liveness3d session; nothing is added to the
    /// request.
    /// </summary>
    public Task PrepareFaceTecLiveness3dRequestAsync<T>(T session, FaceTecSessionRequestProcessor context) where T : BioSession, IFaceLivenessSession
    {
        if (context.SessionType != FaceTecSessionTypes.Liveness3d)
        {
            throw new InvalidOperationException("Expected Liveness3d FaceTecSessionType");
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Rejects sessions that do not use FaceTec ID scan. For IDScanThen3D2DMatch, the face map of
    /// the last successful capture is attached so the document photo can be matched against it. If
    /// no such face exists, FaceMap is set to null.
    /// </summary>
    public async Task PrepareFaceTecIdScanRequestAsync<T>(T session, FaceTecSessionRequestProcessor context) where T : BioSession, IFaceLivenessSession
    {
        if (session.IdentificationDocumentProvider != IdentificationDocumentProviders.FaceTec_IdScan)
        {
            throw new InvalidOperationException("No FaceTec ID scan action is pending for this session");
        }
        if (context.SessionType == FaceTecSessionTypes.IDScanThen3D2DMatch)
        {
            var face = await _faceTecService.LoadLastCapturedFaceAsync(session, true, true);
            context.ServerRequest.FaceMap = face?.FaceTecFaceMapBytes;
        }
    }

    /// <summary>
    /// For a FaceTec session the next step is always Start3DLiveness. Any other provider throws
    /// InvalidOperationException.
    /// </summary>
    public Task<FaceTecV10SdkActions> GetNextLiveness3dSdkActionAsync<T>(T session) where T : BioSession, IFaceLivenessSession
    {
        if (session.FaceLivenessProvider != FaceLivenessProviders.FaceTec)
        {
            throw new InvalidOperationException("No FaceTec liveness action is pending for this session");
        }

        return Task.FromResult(FaceTecV10SdkActions.Start3DLiveness);
    }

    /// <summary>
    /// The ID scan may start only after the face liveness status reports Success true. The
    /// comparison == true makes a null Success count as not complete.
    /// </summary>
    public async Task<FaceTecV10SdkActions> GetNextIdScanSdkActionAsync<T>(T session) where T : BioSession, IFaceLivenessSession
    {
        if (session.IdentificationDocumentProvider != IdentificationDocumentProviders.FaceTec_IdScan)
        {
            throw new InvalidOperationException("No FaceTec ID scan action is pending for this session");
        }
        var status = await GetFaceLivenessSessionStatusInfoAsync(session);
        if (!(status.Success == true))
        {
            throw new InvalidOperationException("Id scan can only be started after liveness completion");
        }

        // Only MatchFaceToDocument == true picks the face-matching action; false or null gives
        // StartIDScanOnly.
        return session.MatchFaceToDocument == true ? FaceTecV10SdkActions.StartIDScanThen3D2DMatch : FaceTecV10SdkActions.StartIDScanOnly;
    }
}
