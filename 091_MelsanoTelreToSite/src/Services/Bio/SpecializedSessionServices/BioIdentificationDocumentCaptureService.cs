/*
 * Handles identification-document capture sessions. It loads the captured document from the
 * session's provider (FaceTec ID scan here), stores it as the session's result blob and marks the
 * session succeeded or failed. It builds dashboard models and status models for these sessions.
 * Sensitive-data summaries are built either from the stored result blob or, when none exists yet,
 * by loading the document live from the provider. The FaceTec ID scan hooks check that the session
 * uses the FaceTec ID scan provider before allowing any scan step.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;
using BioIdentificationDocumentCaptureSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioIdentificationDocumentCaptureSessionModel;
using IBioIdentificationDocumentCaptureSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.IBioIdentificationDocumentCaptureSessionModel;

namespace Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;

public class BioIdentificationDocumentCaptureService(
    AppDbContext dbContext,
    BioSessionsRepository bioSessionsRepository,
    ScopedModelConverter scopedModelConverter,
    BioSensitiveDataService bioSensitiveDataService,
    Melsano.TelreTo.Site.Services.FaceTec.FaceTecService faceTecService)
    : SpecializedBioSessionServiceBase<BioIdentificationDocumentCaptureSession,
        BioIdentificationDocumentCaptureSessionModel>
{

    private AppDbContext dbContext = dbContext;
    private BioSessionsRepository bioSessionsRepository = bioSessionsRepository;
    private ScopedModelConverter scopedModelConverter = scopedModelConverter;
    private BioSensitiveDataService bioSensitiveDataService = bioSensitiveDataService;
    private Melsano.TelreTo.Site.Services.FaceTec.FaceTecService faceTecService = faceTecService;

    /// <summary>
    /// Success depends only on whether a document could be loaded, so a session with no provider
    /// chosen ends as failed. With saveChanges false, saving the context is left to the caller,
    /// which lets several updates be saved together.
    /// </summary>
    protected override async Task FinishSessionAsync(
        Melsano.TelreTo.Site.Entities.BioIdentificationDocumentCaptureSession session, bool saveChanges = true)
    {

        var document = await LoadCapturedDocumentFromSessionAsync(session);
        if (document != null)
        {
            await bioSessionsRepository.StoreSessionResultBlobAsync(session, null, document);
            bioSessionsRepository.SetSessionSucceeded(session);
        }
        else
        {
            bioSessionsRepository.SetSessionFailed(session);
        }
        if (saveChanges)
        {
            await dbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Takes the base BioSession type so sessions of other kinds can use it too. onlySuccessfull is
    /// passed unchanged to the FaceTec loader. Finishing a session uses the default true, while the
    /// sensitive-data lookup passes false.
    /// </summary>
    public async Task<LoadedIdentificationDocumentReference?> LoadCapturedDocumentFromSessionAsync(
        Melsano.TelreTo.Site.Entities.BioSession session,
        bool onlySuccessfull = true)
    {
        var idProvider = session.IdentificationDocumentProvider;

        // A null provider means nothing was captured. FinishSessionAsync treats the resulting null
        // as failure, and the sensitive-data path treats it as no document data.
        if (idProvider is null)
        {
            return null;
        }
        if (idProvider == IdentificationDocumentProviders.FaceTecIdScan)
        {
            return await faceTecService.LoadCapturedDocumentAsync(session, onlySuccessfull);
        }
        throw new NotImplementedException();
    }

    protected override async Task<BioIdentificationDocumentCaptureSessionModel> ToModelAsync(
        Melsano.TelreTo.Site.Entities.BioIdentificationDocumentCaptureSession session)
    {
        // The callback runs during conversion so that the two document-specific fields are added
        // on top of the common session fields.
        var model = await this.scopedModelConverter.ToModelAsync<BioIdentificationDocumentCaptureSessionModel>(session, model =>
        {
            InitializeIdentificationDocumentCaptureSessionModel(session, model);
        });
        return model;
    }

    /// <summary>
    /// Generic over any BioSession and any model implementing the capture interface, so other
    /// session services can share this two-field mapping.
    /// </summary>
    public void InitializeIdentificationDocumentCaptureSessionModel
        <TSession, TModel>(TSession session, TModel model)
        where TSession : Melsano.TelreTo.Site.Entities.BioSession
        where TModel : IBioIdentificationDocumentCaptureSessionModel
    {
        model.IdentificationDocumentProvider = session.IdentificationDocumentProvider;
        model.MatchFaceToDocument = session.MatchFaceToDocument;
    }

    public async Task<BioSensitiveIdentificationDocumentDataModel?>
        GetCapturedDocumentSensitiveDataFromSessionAsync(Melsano.TelreTo.Site.Entities.BioSession session)
    {
        // Loads without the success filter, so a null document (no provider) is passed straight on
        // to GetDocumentSensitiveData.
        return this.bioSensitiveDataService.GetDocumentSensitiveData(
            await LoadCapturedDocumentFromSessionAsync(session, onlySuccessfull: false));
    }

    protected override async Task<BioSessionSensitiveDataModel> GetSessionSensitiveDataSummaryAsync(
        Melsano.TelreTo.Site.Entities.BioIdentificationDocumentCaptureSession session)
    {
        // A ResultBlobVersion above 0 means a result blob was stored, for example by
        // FinishSessionAsync, and URLs come from that stored data. At version 0 the document is
        // fetched from the provider instead, e.g. for a session that has not finished yet.
        return new BioSessionSensitiveDataModel
        {
            Document = session.ResultBlobVersion > 0 ?
                this.GetSessionSensitiveDataFromResult(
                    session, await this.bioSessionsRepository.GetBioSessionResultDataAsync(session)) :
                await GetCapturedDocumentSensitiveDataFromSessionAsync(session)
        };
    }

    public BioSensitiveIdentificationDocumentDataModel?
        GetSessionSensitiveDataFromResult(
            Melsano.TelreTo.Site.Entities.BioSession session,
            BioSessionResultStorageData result)
    {
        // Each URL is set only when its part exists and has non-empty content; the ?? true treats
        // a missing part as empty. Example: FrontImage with bytes and BackImage null gives a
        // FrontImageUrl and a null BackImageUrl. With no DocumentData at all the result is null.
        if (result.DocumentData != null)
        {
            var model = new BioSensitiveIdentificationDocumentDataModel();
            {
                model.BackImageUrl = !(result.DocumentData.BackImage?.Content.IsNullOrEmpty() ?? true)
                    ? this.bioSensitiveDataService.GetUrlFromResultData(session,
                        BioSensitiveDataTypes.CapturedDocumentBackImage) : null;
                model.FrontImageUrl = !(result.DocumentData.FrontImage?.Content.IsNullOrEmpty() ?? true)
                    ? this.bioSensitiveDataService.GetUrlFromResultData(session,
                        BioSensitiveDataTypes.CapturedDocumentFrontImage) : null;
                model.FaceCropImageUrl = !(result.DocumentData.FaceCropImage?.Content.IsNullOrEmpty() ?? true)
                    ? this.bioSensitiveDataService.GetUrlFromResultData(session,
                        BioSensitiveDataTypes.CapturedDocumentFaceCropImage) : null;
                model.FileUrl = !(result.DocumentData.File?.Content.IsNullOrEmpty() ?? true)
                    ? this.bioSensitiveDataService.GetUrlFromResultData(session,
                        BioSensitiveDataTypes.CapturedDocumentFile) : null;
            };
            return model;
        }
        return null;
    }

    public async Task<IdentificationDocumentCaptureSessionStatusModel>
        GetIdentificationDocumentCaptureSessionStatusAsync(Melsano.TelreTo.Site.Entities.BioSession session)
    {
        // Accepts only capture sessions, because the status is built from capture-specific fields.
        if (session.Type != BioSessionTypes.IdentificationDocumentCapture)
        {
            throw new ApiException(ErrorCodesV2.ArgumentInvalid,
                "Identification document capture session expected");
        }
        // A session with no provider chosen yet still passes and gets its status from FaceTec.
        if (session.IdentificationDocumentProvider is not null &&
            session.IdentificationDocumentProvider != IdentificationDocumentProviders.FaceTecIdScan)
        {
            throw new NotImplementedException();
        }
        // Success comes from SuccessIfEnded, and ResultDataAvailable reflects whether a result
        // blob was stored.
        return new IdentificationDocumentCaptureSessionStatusModel
        {
            SessionId = session.Id,
            Success = session.SuccessIfEnded,
            IdCaptureStatus = await this.faceTecService.GetFaceTecIdScanSessionStatusAsync(session),
            SubjectIdentifier = session.SubjectIdentifier,
            ResultDataAvailable = session.HasResultBlob,
        };
    }

    protected override Task GenerateResultReportAsync(
        Melsano.TelreTo.Site.Entities.BioIdentificationDocumentCaptureSession session, Stream outStream,
        bool forceRegeneration)
    {
        throw new NotImplementedException();
    }

    protected override Task PrepareFaceTecIdScanRequestAsync(
        Melsano.TelreTo.Site.Entities.BioIdentificationDocumentCaptureSession session,
        FaceTecSessionRequestProcessor context)
    {
        // No request data is prepared here; the only work is rejecting sessions that are not set
        // to FaceTec ID scan.
        if (session.IdentificationDocumentProvider != IdentificationDocumentProviders.FaceTecIdScan)
        {
            throw new InvalidOperationException("No FaceTec ID scan action is pending for this session");
        }
        return Task.CompletedTask;
    }

    protected override Task<FaceTecV10SdkActions> GetNextIdScanSdkActionAsync(
        Melsano.TelreTo.Site.Entities.BioIdentificationDocumentCaptureSession session)
    {
        if (session.IdentificationDocumentProvider != IdentificationDocumentProviders.FaceTecIdScan)
        {
            throw new InvalidOperationException("No FaceTec ID scan action is pending for this session");
        }
        // Capture sessions only scan the document, so once the provider check passes the next SDK
        // action is StartIDScanOnly.
        return Task.FromResult(FaceTecV10SdkActions.StartIDScanOnly);
    }
}
