using Melsano.Abstractions;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Data;

namespace Melsano.TelreTo.Site.Services.Bio;

/// <summary>
/// Handles the FaceTec id-scan result of one request: works out the captured side, runs the front
/// or back validations and turns the verdict into accept, retry or abort, recording the decision on
/// the current attempt.
/// </summary>
public class FaceTecIdScanService
{
    private ITimeProvider _timeProvider;
    private ILogger<FaceTecIdScanService> _logger;
    private IOptions<BioConfig> _bioConfig;
    private RequestContext _requestContext;
    private FaceTecIdScanValidationService _idScanValidationService;
    private FaceTecService _faceTecService;
    private FaceTecRepository _faceTecRepository;
    private AppDbContext _dbContext;

    public FaceTecIdScanService(
        ITimeProvider timeProvider,
        ILogger<FaceTecIdScanService> logger,
        IOptions<BioConfig> bioConfig,
        RequestContext requestContext,
        FaceTecIdScanValidationService idScanValidationService,
        FaceTecService faceTecService,
        FaceTecRepository faceTecRepository,
        AppDbContext dbContext)
    {
        _timeProvider = timeProvider;
        _logger = logger;
        _bioConfig = bioConfig;
        _requestContext = requestContext;
        _idScanValidationService = idScanValidationService;
        _faceTecService = faceTecService;
        _faceTecRepository = faceTecRepository;
        _dbContext = dbContext;
    }

    /// <summary>
    /// Settings are resolved per request, so a session type switch only changes which block is
    /// read; a missing FaceTecIdScan block yields default settings instead of null.
    /// </summary>
    private FaceTecIdScanSettings resolveSettings(BioSession session)
    {
        // Video identification uses its own block; other workflows fall back to the FaceTecIdScanSettings defaults.
        return session switch
        {
            VideoIdentificationSession => _bioConfig.Value.VideoIdentification.FaceTecIdScan,
            _ => _bioConfig.Value.FaceTecIdScan ?? new FaceTecIdScanSettings(),
        };
    }

    /// <summary>
    /// Whether this workflow **kind** is subject to a validation policy —
    /// i.e. whether the FaceTec id-scan cascade may run validations and abort.
    /// Only video-identification sessions are; all other sessions stay passive.
    /// </summary>
    public static bool HasAcceptancePolicy(BioSession session)
    {
        return session is VideoIdentificationSession;
    }

    public async Task HandleIdScanResultAsync(
        BioSession session,
        FaceTecSessionRequestProcessor context,
        FaceTecIdScanEnrichment? enrichment)
    {
        // pre-flight check — id-scan should only happen on /success requests
        if (context.AttemptStorageData is not FaceTecV10IdScanAttemptStorageData idScanData)
        {
            // Reaching here without id-scan attempt data means the request is not an id-scan
            // success; nothing is decided or recorded.
            throw new InvalidOperationException("Invalid IdScan data");
        }

        FaceTecIdScanSettings settings = resolveSettings(session);

        // Passive-processing short circuit. The acceptance-policy decision — what to do,
        // which validations to run, abort/retry/accept — is the swappable concern packaged
        // as HasAcceptancePolicy(), not a settings knob. A session whose workflow is
        // subject to a validation policy runs the cascade below.
        if (!HasAcceptancePolicy(session))
        {
            // Passive: "accept" the attempt (nothing more to do — PhotoIDNextStep
            // already reflects the result FaceTec determined) and flag the session
            // complete. No validations, no retry/abort/chosen-bookkeeping.
            context.ApplyPassiveIdScanCompletion(idScanData);
            // The passive path returns before any attempt is loaded, counted or marked chosen, so
            // IdScanDecision stays unset for these sessions.
            return;
        }

        await handleAcceptancePolicyAsync(session, context, idScanData, settings, enrichment);
    }

    private async Task handleAcceptancePolicyAsync(
        BioSession session,
        FaceTecSessionRequestProcessor sessionContext,
        FaceTecV10IdScanAttemptStorageData idScanData,
        FaceTecIdScanSettings settings,
        FaceTecIdScanEnrichment? enrichment)
    {
        // Every branch of the side-specific check below assigns this before it is passed on.
        FaceTecIdScanDecisionActions result;

        // detect current side
        FaceTecIdScanDocumentSides documentSide = idScanData.PhotoIDNextStep switch
        {
            FaceTecV10PhotoIDScanNextStep.FRONT_RETRY => FaceTecIdScanDocumentSides.Front,
            FaceTecV10PhotoIDScanNextStep.BACK => FaceTecIdScanDocumentSides.Front, // going to back now
            FaceTecV10PhotoIDScanNextStep.BACK_RETRY => FaceTecIdScanDocumentSides.Back,
            FaceTecV10PhotoIDScanNextStep.USER_CONFIRM => FaceTecIdScanDocumentSides.Back,
            FaceTecV10PhotoIDScanNextStep.COMPLETE => FaceTecIdScanDocumentSides.Back, // completed before returning to us (on the back side)
            _ => throw new NotImplementedException("Cannot detect the id-scan document side for this PhotoIDNextStep.")
        };

        // For one-sided documents there's no Back side to capture: FaceTec reaches
        // USER_CONFIRM / COMPLETE without any back image, so we pin the side to Front
        // regardless of where the next step is pointing.
        bool isOneSidedDocument = idScanData.PhotoIDNextStep is
                (FaceTecV10PhotoIDScanNextStep.USER_CONFIRM
                or FaceTecV10PhotoIDScanNextStep.COMPLETE)
            && !hasBack(idScanData);
        // Without this override a one-sided document would be validated as a back and fail for
        // lack of chosen front fields.
        if (isOneSidedDocument)
        {
            documentSide = FaceTecIdScanDocumentSides.Front;
        }

        // Stored before the budget count below; that count queries the database, so it includes
        // this attempt only if it has already been saved.
        sessionContext.CurrentAttempt.IdScanDocumentSide = documentSide;

        // capture what level the match face to document achieved.
        if (documentSide == FaceTecIdScanDocumentSides.Front && idScanData is FaceTecV10IdScanMatch3d2dAttemptStorageData document3d2dIdScanData)
        {
            // Only front captures carry the 3D-2D face match, so a back capture never overwrites
            // the level recorded from the front.
            session.MatchFaceToDocumentMatchedLevel = document3d2dIdScanData.MatchLevel;
        }

        // load previous attempts
        await _faceTecRepository.LoadAllAttemptsAsync(sessionContext.FaceTecSession);

        // fill validation context
        FaceTecIdScanValidationContext validationContext = new FaceTecIdScanValidationContext
        {
            Subscription = await _requestContext.GetSubscriptionAsync(),
            Settings = settings,
            BioConfig = _bioConfig.Value,
            BioSession = session,
            ExpectedIdCaptureParams = enrichment?.ExpectedIdCaptureParams,
            IsUnderBudget = await isUnderBudgetAsync(sessionContext.FaceTecSession, documentSide, settings),
            AttemptData = idScanData,
            CurrentFields = _faceTecService.GetIdScanFields(idScanData),
            CurrentDocumentSide = documentSide,
            IsOneSidedDocument = isOneSidedDocument,
        };

        // Alias of validationContext; the validation service fills Validations and
        // SkippedValidationStrategiesToImproveUX on this same object, and the decision metadata
        // reads them later.
        FaceTecIdScanValidationContext context = validationContext;
        // check decision
        if (documentSide == FaceTecIdScanDocumentSides.Front)
        {
            result = _idScanValidationService.CheckFront(context);
        }
        else
        {
            // The back is compared against the front chosen earlier; a back arriving with no
            // chosen front breaks the flow order and throws rather than validating against
            // nothing.
            context.FrontChosenFields = await getChosenFrontFieldsAsync(sessionContext.FaceTecSession)
                                        ?? throw new InvalidOperationException("Front chosen fields must exist on idscan back side validation");
            context.MrzData = _faceTecService.GetBackMrz(idScanData);
            result = _idScanValidationService.CheckBack(context);
        }

        // Client debug info for the one-sided path, explaining why a one-sided
        // document was routed to the front.
        List<string>? debugInfo = isOneSidedDocument && settings.FillDecisionMetadataDebugInfo ? oneSidedDebugInfo(context) : null;

        // Debug info is only built for one-sided documents and only when the settings ask for it;
        // otherwise the decision gets an empty list.
        await handleDecisionAsync(context, sessionContext, enrichment, settings, result, debugInfo);
    }

    private async Task handleDecisionAsync(
        FaceTecIdScanValidationContext context,
        FaceTecSessionRequestProcessor requestProcessor,
        FaceTecIdScanEnrichment? enrichment,
        FaceTecIdScanSettings settings,
        FaceTecIdScanDecisionActions result,
        List<string>? debugInfo = null)
    {
        // The side comes from the context, so it already reflects the one-sided override to Front.
        FaceTecIdScanDocumentSides documentSide = context.CurrentDocumentSide;

        bool abort = false;
        bool acceptedIdScan = false;

        FaceTecIdScanDecisionMetadata decision = new FaceTecIdScanDecisionMetadata
        {
            Action = result,
            Validations = context.Validations,
            SkippedValidationStrategiesToImproveUX = context.SkippedValidationStrategiesToImproveUX,
            DebugInfo = debugInfo ?? new List<string>(),
        };

        // Force retry while under budget, otherwise finish
        if (result == FaceTecIdScanDecisionActions.ForceRetry)
        {
            // The budget is counted again here rather than reusing context.IsUnderBudget, because
            // the validation call may have touched the attempts in between.
            bool underBudget = await isUnderBudgetAsync(requestProcessor.FaceTecSession, documentSide, settings);
            if (underBudget)
            {
                if (documentSide == FaceTecIdScanDocumentSides.Back
                    && context.AttemptData.PhotoIDNextStep == FaceTecV10PhotoIDScanNextStep.BACK_RETRY)
                {
                    _logger.LogInformation("BACK_RETRY as expected. BioSession: {BioSessionId}, FaceTecAttempt: {FaceTecAttemptId}", context.BioSession.Id, requestProcessor.CurrentAttempt?.Id);
                }
                else if (documentSide == FaceTecIdScanDocumentSides.Front
                         && context.AttemptData.PhotoIDNextStep == FaceTecV10PhotoIDScanNextStep.FRONT_RETRY)
                {
                    _logger.LogInformation("FRONT_RETRY as expected. BioSession: {BioSessionId}, FaceTecAttempt: {FaceTecAttemptId}", context.BioSession.Id, requestProcessor.CurrentAttempt?.Id);
                }
                else
                {
                    // asking to force retry, when not asked, overrides! Let's put this session under our control again
                    decision.PostProcessingResult = await requestProcessor.PostProcessIdScanRequestAsync(
                        extraOverrides: new[] { FaceTecBehaviorOverrides.FORCE_RETRY },
                        expectedNextSteps: Array.Empty<FaceTecV10PhotoIDScanNextStep>());
                }
            }
            else
            {
                // Out of budget, a forced retry becomes an abort and the side is not accepted.
                abort = true;
            }
        }

        // Early abort
        if (decision.Action == FaceTecIdScanDecisionActions.EarlyAbort)
        {
            abort = true;
        }

        // Accept this side
        if (decision.Action == FaceTecIdScanDecisionActions.Selected)
        {
            // Only one attempt per side stays chosen; the back validation later loads the chosen
            // front from this flag.
            await markChosenAsync(requestProcessor.FaceTecSession, requestProcessor.CurrentAttempt!, documentSide);

            if (documentSide == FaceTecIdScanDocumentSides.Back
                || context.IsOneSidedDocument)
            {
                requestProcessor.SdkResponse.IdScanComplete = true;
                // A back or a one-sided front completes the whole id scan, so the session is
                // stamped as succeeded here.
                requestProcessor.FaceTecSession.DateSucceeded = _timeProvider.Now;

                // just in case (Front was denied by rekognition but the Back was approved, force sucess) (or a one-sided document)
                enrichment?.SetIdScanComplete?.Invoke(true);

                acceptedIdScan = true;

                // Forcing the user to repeat the id-front and id-back captures until MATCHING_2D/MATCHING_3D/MATCHING_MRZ but go to next step assuming that we already have the info
                if (context.AttemptData.PhotoIDNextStep != FaceTecV10PhotoIDScanNextStep.COMPLETE)
                {
                    abort = true;
                    if (context.AttemptData.PhotoIDNextStep == FaceTecV10PhotoIDScanNextStep.BACK_RETRY)
                    {
                        // Only a back FaceTec wanted retried is marked as forced; for USER_CONFIRM
                        // the abort alone ends the launch.
                        decision.ForcedAcceptance = true;
                    }
                }
            }
            // if not, we need to retarget the back
            if (documentSide == FaceTecIdScanDocumentSides.Front && !context.IsOneSidedDocument)
            {
                // Forcing the user to repeat the id-front capture but (go to back ignoring some checks from FaceTec) assuming that we will validate this face ourselves.
                if (context.AttemptData.PhotoIDNextStep == FaceTecV10PhotoIDScanNextStep.FRONT_RETRY)
                {
                    decision.ForcedAcceptance = true;
                    decision.PostProcessingResult = await requestProcessor.PostProcessIdScanRequestAsync(
                        extraOverrides: new[]
                        {
                            FaceTecBehaviorOverrides.IGNORE_UNEXPECTED_MEDIA,
                            FaceTecBehaviorOverrides.IGNORE_FACE_TAMPERING,
                            FaceTecBehaviorOverrides.IGNORE_TEXT_TAMPERING,
                            FaceTecBehaviorOverrides.IGNORE_WATERMARK_DETECTION,
                            FaceTecBehaviorOverrides.IGNORE_OCR_VALIDATION
                        },
                        expectedNextSteps: new[]
                        {
                            FaceTecV10PhotoIDScanNextStep.BACK,
                            FaceTecV10PhotoIDScanNextStep.COMPLETE
                        });
                }
            }
        }

        if (abort)
        {
            // SetIdScanComplete(false) only runs when nothing was accepted, so it never undoes the
            // success reported for an accepted back or one-sided front.
            if (!acceptedIdScan)
            {
                // just in case 
                enrichment?.SetIdScanComplete?.Invoke(false);
            }
            requestProcessor.SdkResponse.AbortCurrentLaunch = true;
        }

        // Written on every policy run, including plain accepts and retries, so each attempt keeps
        // the verdict and validations it got.
        requestProcessor.CurrentAttempt!.IdScanDecision = decision;
        requestProcessor.CurrentAttempt.IdScanDecisionVersion = decision.GetVersion();
    }

    /// <summary>
    /// Debug lines for a one-sided document: they expose whether the document had
    /// anything on the back, which OCR data was read and the face match level.
    /// </summary>
    private static List<string> oneSidedDebugInfo(FaceTecIdScanValidationContext ctx)
    {
        // Null images show as -1, so a missing image reads differently from an empty one.
        FaceTecV10IdScanAttemptStorageData data = ctx.AttemptData;

        return
        [
            "One-sided document: FaceTec finished without a back side; the front checks decide.",
            $"PhotoIDNextStep: {data.PhotoIDNextStep}",
            $"Front image/crop bytes: {data.PhotoIDFrontImage?.Length ?? -1}/{data.PhotoIDFrontCrop?.Length ?? -1}; back image/crop bytes: {data.PhotoIDBackImage?.Length ?? -1}/{data.PhotoIDBackCrop?.Length ?? -1} (-1 = null)",
            "OCR document type: " + (ctx.CurrentFields?.DocumentType ?? "(none)")
            + "; country: " + (ctx.CurrentFields?.DocumentCountry ?? "(none)"),
            $"MrzStatus: {data.MrzStatus?.ToString() ?? "(none)"}; DidMatchIDScanToOCRTemplate: {data.DidMatchIDScanToOCRTemplate?.ToString() ?? "(none)"}; IsUniversalIDMode: {data.IsUniversalIDMode?.ToString() ?? "(none)"}",
            "Face-to-document match level: " + (ctx.BioSession.MatchFaceToDocumentMatchedLevel?.ToString() ?? "(none)")
            + "; minimum: " + (ctx.Subscription.DocumentFaceMatch3d2dMinMatchLevel ?? ctx.BioConfig.DocumentFaceMatch3d2dMinMatchLevel),
            $"Front attempts under budget: {ctx.IsUnderBudget}",
        ];
    }

    /// <summary>
    /// Loads the identification fields of the attempt chosen for the "Front" side, so they can be compared on the "Back" side.
    /// Returns null when no front attempt was chosen.
    /// </summary>
    private async Task<IdentificationDocumentFields?> getChosenFrontFieldsAsync(FaceTecSession faceTecSession)
    {
        string frontCode = EnumEncoding.GetCode(FaceTecIdScanDocumentSides.Front);
        // The first chosen match is taken; markChosenAsync clears older flags so that normally
        // only one exists.
        FaceTecAttempt? chosenAttempt = await _dbContext.FaceTecAttempts
            .Include(a => a.Session)
            .FirstOrDefaultAsync(a => a.SessionId == faceTecSession.Id
                                      && a.IdScanDocumentSideCode == frontCode
                                      && a.IsChosenForIdScan);

        return chosenAttempt != null
            ? await _faceTecService.GetIdScanFieldsForAttemptAsync(chosenAttempt)
            : null;
    }

    private async Task markChosenAsync(FaceTecSession faceTecSession, FaceTecAttempt attempt, FaceTecIdScanDocumentSides side)
    {
        string sideCode = EnumEncoding.GetCode(side);
        // Clearing flags on other attempts relies on them being tracked, so the change is
        // persisted with the next SaveChanges.
        List<FaceTecAttempt> currentChosenAttempts = await _dbContext.FaceTecAttempts
            .Where(a => a.SessionId == faceTecSession.Id
                        && a.IdScanDocumentSideCode == sideCode
                        && a.IsChosenForIdScan)
            .ToListAsync();

        foreach (FaceTecAttempt currentChosenAttempt in currentChosenAttempts)
        {
            currentChosenAttempt.IsChosenForIdScan = false;
        }

        attempt.IsChosenForIdScan = true;
    }

    private async Task<bool> isUnderBudgetAsync(FaceTecSession faceTecSession, FaceTecIdScanDocumentSides side, FaceTecIdScanSettings settings)
    {
        string sideCode = EnumEncoding.GetCode(side);

        int count = await _dbContext.FaceTecAttempts
            .CountAsync(a => a.SessionId == faceTecSession.Id && a.IdScanDocumentSideCode == sideCode);

        // First attempt counts as well
        int total = count + 1;

        int max = side switch
        {
            FaceTecIdScanDocumentSides.Front => settings.MaxFrontAttempts,
            _ => settings.MaxBackAttempts
        };

        // Strictly less than: when the maximum is 1 or less no retry is ever allowed.
        return total < max;
    }

    private static bool hasBack(FaceTecV10IdScanAttemptStorageData idScanData)
    {
        // The back counts as present if either the full image or the crop is non-empty.
        return !idScanData.PhotoIDBackImage.IsNullOrEmpty()
               || !idScanData.PhotoIDBackCrop.IsNullOrEmpty();
    }
}
