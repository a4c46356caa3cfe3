/*
 * Runs the extra signer checks an electronic signature can demand, for a single flow action
 * (signed-in or reached by ticket) and for a signature batch: biometric consent, bio liveness and
 * document-capture sessions, a Pix payment from the signer's own CPF, and one-time codes by SMS,
 * WhatsApp or e-mail. Each public entry finds the flow action and the user (the logged agent, a
 * decoded ticket, or the batch agent) and checks that the user may act. It then hands off to a
 * private worker shared by all entry points. Bio sessions, Pix authentications and codes are rows
 * in the shared dbContext, saved inside these methods. A bio session must be started and then
 * completed before liveness validation accepts it, and a Pix authentication must be generated,
 * paid and then validated. Gateway failures are logged and turned into API errors; refunds and
 * code delivery run as queued background jobs.
 */
using Hangfire;
using Melsano.GerenciaNet.Api;
using Melsano.GerenciaNet.Api.Common;
using Melsano.GerenciaNet.Api.Pix.Request;
using Melsano.GerenciaNet.Api.Pix.Response;
using Melsano.GerenciaNet.Client;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Client;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RT.Comb;
using System.Globalization;
using System.Security.Claims;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;
using Document = Melsano.Signer.Site.Entities.Document;

namespace Melsano.Signer.Site.Business;

public partial class ElectronicSignatureAuthenticationService
{
    private readonly AppDbContext dbContext;
    /// <summary>
    /// Source of the acting user: UserAgent for the signed-in agent, UserAgentIfAny and
    /// AgentUserIdIfAny when a caller may be anonymous, and InitializeAsync to switch to a batch
    /// agent.
    /// </summary>
    private readonly BusinessService business;
    private readonly FlowActionRepository flowActionRepository;
    /// <summary>
    /// Builds the API exceptions thrown throughout; every refusal here goes through it with an
    /// ErrorCodes value.
    /// </summary>
    private readonly ExceptionBuilder exception;
    /// <summary>
    /// Creates the COMB (time-ordered) GUIDs used as bio session ids.
    /// </summary>
    private readonly ICombProvider combProvider;
    /// <summary>
    /// Read through .Value at each use: limits on messages and attempts, code validity and the
    /// resend threshold.
    /// </summary>
    private readonly IOptions<ElectronicSignatureAuthenticationCodeConfig> electronicSignatureAuthenticationCodeConfig;
    /// <summary>
    /// Pix settings taken once from ElectronicSignatureConfig in the constructor: charge ceiling,
    /// expiration, invalid-payment limit and the date window for payment lookup.
    /// </summary>
    private readonly ElectronicSignaturePixAuthenticationConfig electronicSignaturePixAuthenticationConfig;
    /// <summary>
    /// Decodes public tickets into a flow action id and rule user id, and tells batch tickets apart
    /// from flow-action tickets.
    /// </summary>
    private readonly IFlowActionTicketProvider flowActionTicketProvider;
    private readonly FlowActionService flowActionService;
    private readonly Grant.Id.Client.IGrantIdUserService grantIdUserService;
    private readonly TransactionService transactionService;
    private readonly DocumentRepository documentRepository;
    private readonly IGerenciaNetService gerenciaNetService;
    /// <summary>
    /// Client of the bio server: starts and completes liveness and document-capture sessions and
    /// returns their result data, including the face image.
    /// </summary>
    private readonly IRestBioService restBioService;
    private readonly ModelConverter mc;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<ElectronicSignatureConfig> eletronicSignatureConfig;
    /// <summary>
    /// Looks up existing Pix authentications and codes by user plus flow action, or by user plus
    /// batch.
    /// </summary>
    private readonly ElectronicSignatureAuthenticationRepository electronicSignatureAuthenticationRepository;
    private readonly ILogger<ElectronicSignatureAuthenticationService> logger;
    /// <summary>
    /// Queues background work; used for Pix refunds and for sending authentication codes after the
    /// rows are saved.
    /// </summary>
    private readonly IJobScheduler jobScheduler;
    private readonly NotificationService notificationService;
    private readonly BiometricConsentService biometricConsentService;

    public ElectronicSignatureAuthenticationService(
        AppDbContext dbContext,
        BusinessService business,
        FlowActionRepository flowActionRepository,
        ExceptionBuilder exception,
        ICombProvider combProvider,
        IOptions<ElectronicSignatureAuthenticationCodeConfig> electronicSignatureAuthenticationCodeConfig,
        IFlowActionTicketProvider flowActionTicketProvider,
        FlowActionService flowActionService,
        Grant.Id.Client.IGrantIdUserService grantIdUserService,
        TransactionService transactionService,
        DocumentRepository documentRepository,
        IGerenciaNetService gerenciaNetService,
        IRestBioService restBioService,
        ModelConverter mc,
        IOptions<GeneralConfig> generalConfig,
        IOptions<ElectronicSignatureConfig> eletronicSignatureConfig,
        ElectronicSignatureAuthenticationRepository electronicSignatureAuthenticationRepository,
        ILogger<ElectronicSignatureAuthenticationService> logger,
        IJobScheduler jobScheduler,
        NotificationService notificationService,
        BiometricConsentService biometricConsentService
    )
    {
        this.dbContext = dbContext;
        this.business = business;
        this.flowActionRepository = flowActionRepository;
        this.exception = exception;
        this.combProvider = combProvider;
        this.electronicSignatureAuthenticationCodeConfig = electronicSignatureAuthenticationCodeConfig;
        this.flowActionTicketProvider = flowActionTicketProvider;
        this.flowActionService = flowActionService;
        this.grantIdUserService = grantIdUserService;
        this.transactionService = transactionService;
        this.documentRepository = documentRepository;
        this.gerenciaNetService = gerenciaNetService;
        this.restBioService = restBioService;
        this.mc = mc;
        this.generalConfig = generalConfig;
        this.eletronicSignatureConfig = eletronicSignatureConfig;
        this.electronicSignatureAuthenticationRepository = electronicSignatureAuthenticationRepository;
        this.logger = logger;
        this.jobScheduler = jobScheduler;
        this.notificationService = notificationService;
        this.biometricConsentService = biometricConsentService;
        // The Pix section is copied out of the options value once here, so later changes to it are
        // not seen by this instance.
        electronicSignaturePixAuthenticationConfig = eletronicSignatureConfig.Value.PixAuthentication;
    }

    #region flow action biometric consent

    /// <summary>
    /// The signed-in path: the agent must be one of the action's allowed users, or NOT_ALLOWED is
    /// thrown before any consent is stored.
    /// </summary>
    public async Task RegisterFlowActionBiometricConsentAsync(BiometricConsentRegistrationRequest request, string ipAddress)
    {
        var user = business.UserAgent();
        // A missing FlowActionId becomes Guid.Empty, which the repository then has to resolve or
        // reject.
        var flowAction = await getFlowActionAndValidateAllowedUsersAsync(request.FlowActionId.GetValueOrDefault(), user, true);

        // ByTicket false and the agent's id record that consent came from a logged session.
        var origin = new BiometricConsentRequestOrigin(IpAddress: ipAddress, LoggedUserId: user.Id, ByTicket: false);
        await registerBiometricConsentAsync(flowAction, user, request, origin);
    }

    /// <summary>
    /// The public path: the ticket, not the login, decides who consents; a logged-in caller is only
    /// noted, and may be null.
    /// </summary>
    public async Task PublicRegisterFlowActionBiometricConsentAsync(BiometricConsentRegistrationRequest request, string ipAddress)
    {
        var loggedUserId = business.AgentUserIdIfAny();
        // The request's FlowActionId is passed with the ticket so the decoded ticket is tied to
        // that action.
        var ticketData = await flowActionTicketProvider.DecodeFlowActionTicketForFlowActionAsync(request.Ticket, request.FlowActionId);

        var flowAction = await flowActionRepository.SelectByIdAsync(ticketData.FlowActionId, true);
        // The consenting user is the action's user for the ticket's rule user id, which may differ
        // from any logged user.
        var user = flowActionService.GetActionUser(flowAction, ticketData.RuleUserId);

        var origin = new BiometricConsentRequestOrigin(IpAddress: ipAddress, LoggedUserId: loggedUserId, ByTicket: true);
        await registerBiometricConsentAsync(flowAction, user, request, origin);
    }

    /// <summary>
    /// Shared by both paths: the basic signature checks yield the required authentications, and the
    /// Datavalid flag among them tells the consent service whether the signature needs it. The flow
    /// action is the consent source, and its document is the only document covered.
    /// </summary>
    private async Task registerBiometricConsentAsync(FlowAction flowAction, User user, BiometricConsentRegistrationRequest request, BiometricConsentRequestOrigin origin)
    {
        var requiredAuths = await flowActionService.ValidateBasicElectronicSignatureDataAsync(flowAction, user, flowAction.Document);

        await biometricConsentService.RegisterAsync(user,
            signatureRequiresDatavalid: requiredAuths.RequireDatavalid,
            request: request,
            BiometricConsentSourceTypes.FlowAction,
            sourceId: flowAction.Id,
            documents: [flowAction.Document],
            origin);
    }

    #endregion flow action biometric consent

    /// <summary>
    /// Starts a liveness or document-capture session for a signed-in agent allowed on the flow
    /// action.
    /// </summary>
    public async Task<ElectronicSignatureStartBioSessionResponse> GenerateFlowActionBioSessionAsync(Guid flowActionId, string sessionType)
    {
        var user = business.UserAgent();
        var flowAction = await getFlowActionAndValidateAllowedUsersAsync(flowActionId, user, true);

        return await generateElectronicSignatureBioSessionAsync(flowAction, user, flowAction.Document, sessionType);
    }

    public async Task<ElectronicSignatureStartBioSessionResponse> PublicGenerateFlowActionBioSessionAsync(string ticket, string sessionType)
    {
        // ensureValidity true makes decoding refuse a ticket that is no longer valid before any
        // session is created.
        var ticketData = await flowActionTicketProvider.DecodeAsync(ticket, ensureValidity: true);

        var flowAction = await flowActionRepository.SelectByIdAsync(ticketData.FlowActionId, true);
        var user = flowActionService.GetActionUser(flowAction, ticketData.RuleUserId);

        return await generateElectronicSignatureBioSessionAsync(flowAction, user, flowAction.Document, sessionType);
    }

    /// <summary>
    /// For a flow action, whether liveness and an ID scan are required comes from the action's
    /// basic signature validation; for a batch, the flags come from the batch itself.
    /// </summary>
    private async Task<ElectronicSignatureStartBioSessionResponse> generateElectronicSignatureBioSessionAsync(FlowAction flowAction, User user, Document doc, string sessionType)
    {
        var requiredAuths = await flowActionService.ValidateBasicElectronicSignatureDataAsync(flowAction, user, doc);
        return await generateElectronicSignatureBioSessionAsync(flowAction, user, doc, batch: null, sessionType, requiredAuths.RequireLiveness, requiredAuths.RequireIdScan);
    }

    /// <summary>
    /// Only the first document of the batch arguments is tied to the session; an empty Documents
    /// list fails on the index.
    /// </summary>
    public async Task<ElectronicSignatureStartBioSessionResponse> GenerateElectronicSignatureBatchBioSessionAsync(ElectronicSignatureBatch batch, ElectronicSignatureBatchArguments documentsBatch, string sessionType)
    {
        var user = await GetOrInitializeUserAsync(batch);

        var doc = await documentRepository.SelectByIdAsync(documentsBatch.Documents[0].DocumentId);

        return await generateElectronicSignatureBioSessionAsync(null, user, doc, batch, sessionType, batch.RequireLiveness, batch.RequireIdScan);
    }

    /// <summary>
    /// Parses the type, checks it is required, opens the session on the bio server, then stores a
    /// pending session row and returns its id as the authentication id.
    /// </summary>
    private async Task<ElectronicSignatureStartBioSessionResponse> generateElectronicSignatureBioSessionAsync(FlowAction flowAction, User user, Document doc, ElectronicSignatureBatch batch, string sessionTypeStr, bool requiresLiveness, bool requiresIdScan)
    {
        // Parsing ignores case, so "liveness" and "Liveness" both work; an unknown name becomes
        // null and then BIO_SESSION_TYPE_NOT_DEFINED.
        var sessionType = (Enum.TryParse<BioSessionTypes>(sessionTypeStr, true, out var parsedSessionType) ? parsedSessionType : (BioSessionTypes?)null)
                          ?? throw exception.Api(ErrorCodes.BIO_SESSION_TYPE_NOT_DEFINED, null);


        // A type the signature does not require is refused: with RequireIdScan false, a
        // document-capture request throws the same error as an unknown type.
        if ((sessionType == BioSessionTypes.Liveness && !requiresLiveness) || (sessionType == BioSessionTypes.IdentificationDocumentCapture && !requiresIdScan))
        {
            throw exception.Api(ErrorCodes.BIO_SESSION_TYPE_NOT_DEFINED, null);
        }
        // Each session type has its own start in the bio client.
        var response = sessionType == BioSessionTypes.Liveness
            ? await restBioService.StartLivenessSessionAsync(new StartLivenessSessionRequest())
            : await restBioService.StartIdentificationDocumentCaptureSessionAsync(new StartIdentificationDocumentCaptureSessionRequest());

        // The row starts with Success false and no completion date;
        // CompleteElectronicSignatureBioSessionAsync fills both. FlowActionId or batch id is null
        // according to the path.
        var session = new ElectronicSignatureBioSession
        {
            Id = combProvider.Create(),
            DateCreated = DateTimeOffset.Now,
            UserId = user.Id,
            FlowActionId = flowAction?.Id,
            ElectronicSignatureBatchId = batch?.Id,
            DocumentId = doc.Id,
            SessionId = response.SessionId,
            Success = false,
            DateCompleted = null,
            Type = sessionType,
        };

        await dbContext.ElectronicSignatureBioSessions.AddAsync(session);
        // Saved before returning so the AuthenticationId the client gets back already exists when
        // it completes the session.
        await dbContext.SaveChangesAsync();

        // The purpose is SELFIE for liveness and DOCUMENT otherwise. The cellphone restriction
        // follows requiresIdScan alone, so a liveness session also carries it when an ID scan is
        // required.
        return new ElectronicSignatureStartBioSessionResponse
        {
            AuthenticationId = session.Id,
            SessionUrl = response.SessionUrl,
            BioSessionPurpose = (session.Type == BioSessionTypes.Liveness) ? BioSessionPurposeType.SELFIE.ToDescriptionString() : BioSessionPurposeType.DOCUMENT.ToDescriptionString(),
            BioSessionDeviceRestrictionType = requiresIdScan ? BioSessionDeviceRestrictionType.CELLPHONE.ToDescriptionString() : null,
        };
    }

    /// <summary>
    /// Finishes a started session: completes it on the bio server with the client's ticket, checks
    /// the ticket belongs to this session, and stores the outcome.
    /// </summary>
    public async Task<ElectronicSignatureCompleteBioSessionResponse> CompleteElectronicSignatureBioSessionAsync(Guid authenticationId, string completeTicket)
    {
        // Only a session without a completion date matches, so completing the same authentication
        // id twice gives BIO_SESSION_MISSING.
        var session = await dbContext.ElectronicSignatureBioSessions.FirstOrDefaultAsync(bs => bs.Id == authenticationId && bs.DateCompletedUtc == default);
        if (session == null) throw exception.Api(ErrorCodes.BIO_SESSION_MISSING, null);

        // Filled by whichever branch runs; the selfie fields stay null for document capture and
        // for a failed liveness.
        var completeStatusModel = default(BioSessionStatusModel);
        byte[]? selfieImageData = null;
        string? selfieImageContentType = null;

        switch (session.Type)
        {
            case BioSessionTypes.Liveness:
                var completeLivenessSessionStatus = await restBioService.CompleteLivenessSessionAsync(completeTicket);
                completeStatusModel = completeLivenessSessionStatus;

                // Success is nullable; only an explicit true demands a face image.
                if (completeLivenessSessionStatus.Success == true)
                {
                    if (completeLivenessSessionStatus.ResultDataAvailable)
                    {
                        // The result is fetched by the bio server's session id stored at start,
                        // not by the local authentication id.
                        var sessionResult = await restBioService.GetSessionResultDataAsync(session.SessionId);

                        selfieImageData = sessionResult.FaceData?.FaceImage?.Content;
                        selfieImageContentType = sessionResult.FaceData?.FaceImage?.ContentType;
                    }

                    // A successful liveness must come with image bytes and a content type; without
                    // them this is an error rather than a success without a selfie.
                    if (selfieImageData == null || selfieImageData.Length == 0 || string.IsNullOrEmpty(selfieImageContentType))
                    {
                        throw new InvalidOperationException("Expected face image to be returned by bio server");
                    }
                }
                break;
            case BioSessionTypes.IdentificationDocumentCapture:
                var completeIdentificationDocumentCaptureSessionStatus = await restBioService.CompleteIdentificationDocumentCaptureSessionAsync(completeTicket);
                completeStatusModel = completeIdentificationDocumentCaptureSessionStatus;
                // A successful document capture must leave its result on the bio server for the
                // later ID scan check; only its availability is checked here.
                if (completeIdentificationDocumentCaptureSessionStatus.Success == true && !completeIdentificationDocumentCaptureSessionStatus.ResultDataAvailable)
                {
                    throw new InvalidOperationException("Expected result data being available on bio server");
                }
                break;
            default:
                throw exception.Api(ErrorCodes.BIO_SESSION_TYPE_NOT_DEFINED, null);
        }

        // Checked after the server call, so a ticket from another session is refused before
        // anything is written locally.
        if (completeStatusModel.SessionId != session.SessionId)
            throw exception.Api(ErrorCodes.BIO_SESSION_MISSING, null); // completeTicket belongs to a different session

        session.DateCompleted = DateTimeOffset.Now;
        // A null Success from the server is stored as false.
        session.Success = completeStatusModel.Success ?? default;
        await dbContext.SaveChangesAsync();

        return new ElectronicSignatureCompleteBioSessionResponse
        {
            Success = session.Success,
            SelfieImage = selfieImageData,
            SelfieContentType = selfieImageContentType
        };
    }

    /// <summary>
    /// Checks the signer's ID document scan: consent is ensured first and may return a cached scan,
    /// and the scan must match the user and document.
    /// </summary>
    public async Task ValidadeIdScanAuthenticationAsync(BaseElectronicSignatureRequest request, SignatureEvidencesModel evidences, Document doc, User user, FlowAction flowAction, ElectronicSignatureBatch batch, bool withSelfie)
    {
        // AuthenticationId must be present; the null-forgiving Value throws if it is missing.
        var biometricConsentRequest = new BiometricConsentRegistrationRequest { FlowActionId = flowAction?.Id, AuthenticationId = request.AuthenticationId!.Value };

        // The selfie session is only offered to the consent service when the signature also uses a
        // selfie.
        var selfieSessionId = withSelfie ? request.SelfieSessionId : null;

        var cachedDocScanResult = await biometricConsentService.EnsureIdDocumentConsentAsync(user, biometricConsentRequest, selfieSessionId: selfieSessionId, doc);

        // When the cached result came from the selfie session, that selfie also becomes the
        // signature's evidence and is saved at once.
        if (cachedDocScanResult.ResultSource == CachedResultSource.Selfie)
        {
            var selfieModel = cachedDocScanResult.SelfieModel!;

            evidences.SelfieModel = selfieModel;
            writeSelfieEvidences(evidences, selfieModel);
            await dbContext.SaveChangesAsync();
        }

        var docScanResult = cachedDocScanResult.DocScanResult;

        // In a batch, the batch entry for this document is also passed to the ID check; outside a
        // batch it is null.
        var elSigBatchDoc = batch == null ? null : ElectronicSignatureBatchDocument.FirstWithFileId(batch.Documents, doc.Id);
        // With no scan result, nothing is compared and the method returns without error.
        if (docScanResult != null)
        {
            // A non-null string is the reason the scan failed to match; it is logged with user and
            // document ids while the caller only gets NOT_ALLOWED.
            string? validationErrorReason = flowActionService.TestIdOfDocScanResult(docScanResult, user, doc, flowAction, elSigBatchDoc);
            if (validationErrorReason != null)
            {
                logger.LogWarning("Identification document scan did not match User {UserId} for Document {DocumentId}: {Reason}", user.Id, doc.Id, validationErrorReason);
                throw exception.Api(ErrorCodes.NOT_ALLOWED);
            }
        }
    }

    /// <summary>
    /// Finds the user's successful liveness session for this flow action or batch, fetches its face
    /// image from the bio server and writes it as selfie evidence.
    /// </summary>
    public async Task<SelfieModel> ValidateLivenessAuthenticationAsync(BaseElectronicSignatureRequest request, SignatureEvidencesModel evidences, Document doc, User user, FlowAction flowAction, ElectronicSignatureBatch batch)
    {
        ElectronicSignatureBioSession? session;
        // The type is stored as its code (Type itself is not mapped).
        var livenessTypeCode = Melsano.Spa.Engine.EnumEncoding.GetCode(BioSessionTypes.Liveness);
        // A flow-action session must have no batch id and a batch session no flow action id, so a
        // session started for one cannot be used for the other.
        if (flowAction != null)
        {
            session = await dbContext.ElectronicSignatureBioSessions
                                                 .Where(bs => bs.TypeCode == livenessTypeCode && bs.SessionId == request.SelfieSessionId && bs.UserId == user.Id && bs.FlowActionId == flowAction.Id && bs.ElectronicSignatureBatchId == null)
                                                 .FirstOrDefaultAsync();
        }
        else
        {
            session = await dbContext.ElectronicSignatureBioSessions
                                                 .Where(bs => bs.TypeCode == livenessTypeCode && bs.SessionId == request.SelfieSessionId && bs.UserId == user.Id && bs.FlowActionId == null && bs.ElectronicSignatureBatchId == batch.Id)
                                                 .FirstOrDefaultAsync();
        }

        // A session that exists but was never completed successfully fails the same way as no
        // session at all.
        if (session == null || !session.Success)
            throw exception.Api(ErrorCodes.BIO_SESSION_MISSING, null);

        var selfieResultData = await restBioService.GetSessionResultDataAsync(session.SessionId);

        // Only the image content is checked; the content type is copied as given.
        if (selfieResultData.FaceData?.FaceImage?.Content == null)
            throw exception.Api(ErrorCodes.SELFIE_REQUIRED, null);

        var selfieModel = new SelfieModel
        {
            FaceImageData = selfieResultData.FaceData.FaceImage.Content,
            FaceImageContentType = selfieResultData.FaceData.FaceImage.ContentType,
            DatavalidReferenceId = session.DatavalidReferenceId
        };

        // The evidence model is changed in memory here, with nothing saved; unlike the ID scan
        // path, persisting is left to the caller.
        evidences.SelfieModel = selfieModel;
        writeSelfieEvidences(evidences, selfieModel);

        return selfieModel;
    }

    /// <summary>
    /// The selfie a bio session captured becomes the signature's selfie evidence: its image inline,
    /// as the selfie image service stores it, and the liveness authentication it proves.
    /// </summary>
    private static void writeSelfieEvidences(SignatureEvidencesModel evidences, SelfieModel selfieModel)
    {
        // Example: image bytes 0x01 0x02 0x03 become "AQID".
        selfieModel.ContentB64 = Convert.ToBase64String(selfieModel.FaceImageData);
        selfieModel.MimeType = selfieModel.FaceImageContentType;
        // Liveness is added once, so writing selfie evidence twice leaves a single entry.
        if (!evidences.AuthenticationTypes.Contains(AuthenticationTypes.Liveness))
        {
            evidences.AuthenticationTypes.Add(AuthenticationTypes.Liveness);
        }
    }

    /// <summary>
    /// Signed-in Pix path: the agent must be allowed on the flow action; the existing
    /// authentication is reused or refreshed, then mapped to the response.
    /// </summary>
    public async Task<ElectronicSignaturePixAuthenticationResponse> GenerateFlowActionPixAuthenticationAsync(Guid flowActionId)
    {
        var user = business.UserAgent();
        var flowAction = await getFlowActionAndValidateAllowedUsersAsync(flowActionId, user, true);

        var pixAuthentication = await getOrCreatePixAuthenticationAsync(flowAction, user, flowAction.Document);

        return mc.ToModel(pixAuthentication);
    }

    public async Task<ElectronicSignaturePixAuthenticationResponse> PublicGenerateFlowActionPixAuthenticationAsync(PublicElectronicSignaturePixAuthenticationRequest request)
    {
        // A batch ticket without an explicit FlowActionId cannot pick a flow action, so it is
        // refused.
        if (!request.FlowActionId.HasValue && flowActionTicketProvider.IsBatchActionTicket(request.Ticket))
        {
            throw exception.Api(ErrorCodes.FLOW_ACTION_BATCH_TICKET_NOT_ALLOWED);
        }

        var ticketData = await flowActionTicketProvider.DecodeFlowActionTicketForFlowActionAsync(request.Ticket, request.FlowActionId);

        var flowAction = await flowActionRepository.SelectByIdAsync(ticketData.FlowActionId, true);
        var user = flowActionService.GetActionUser(flowAction, ticketData.RuleUserId);

        var pixAuthentication = await getOrCreatePixAuthenticationAsync(flowAction, user, flowAction.Document);

        return mc.ToModel(pixAuthentication);
    }

    /// <summary>
    /// Batch Pix path: the authentication is keyed by user and batch; the first document only feeds
    /// the paused check and the transaction record.
    /// </summary>
    public async Task<ElectronicSignaturePixAuthenticationResponse> GenerateElectronicSignatureBatchPixAuthenticationAsync(ElectronicSignatureBatch batch, ElectronicSignatureBatchArguments documentsBatch)
    {
        var user = await GetOrInitializeUserAsync(batch);

        var doc = await documentRepository.SelectByIdAsync(documentsBatch.Documents[0].DocumentId);

        var pixAuthentication = await getOrCreatePixAuthenticationAsync(null, user, doc, batch);

        return mc.ToModel(pixAuthentication);
    }

    /// <summary>
    /// One Pix authentication exists per user and flow action, or per user and batch; a gateway
    /// charge is requested only when the stored one was paid by the wrong payer or has expired.
    /// </summary>
    private async Task<ElectronicSignaturePixAuthentication> getOrCreatePixAuthenticationAsync(FlowAction? flowAction, User user, Document doc, ElectronicSignatureBatch? batch = null)
    {
        if (doc.IsPaused)
            throw exception.Api(ErrorCodes.DOCUMENT_PAUSED);

        // With no flow action the batch must be given; the null-forgiving access throws otherwise.
        var pixAuthentication = flowAction != null
            ? await electronicSignatureAuthenticationRepository.SelectPixAuthByUserIdAndFlowActionIdAsync(user.Id, flowAction.Id)
            : await electronicSignatureAuthenticationRepository.SelectPixAuthByUserIdAndElectronicSignatureBatchIdAsync(user.Id, batch!.Id);

        if (pixAuthentication == null)
        {
            pixAuthentication = new ElectronicSignaturePixAuthentication
            {
                Id = Guid.NewGuid(),
                UserId = user.Id,
                CreationDate = DateTimeOffset.Now,
                ElectronicSignatureBatchId = batch?.Id,
                FlowActionId = flowAction?.Id,
                Status = ElectronicSignaturePixAuthenticationStatus.Pending
            };

            // Only tracked here; createPixAuthenticationOnGatewayAsync saves it along with the
            // charge data when that call runs.
            dbContext.ElectronicSignaturePixAuthentications.Add(pixAuthentication);
        }

        // A charge still within its expiration and not marked WrongPayer is returned unchanged, so
        // repeated calls show the same QR code.
        if (pixAuthentication.Status == ElectronicSignaturePixAuthenticationStatus.WrongPayer || DateTimeOffset.Now > pixAuthentication.ExpirationDate)
        {
            await createPixAuthenticationOnGatewayAsync(pixAuthentication, user, doc);
        }

        return pixAuthentication;
    }

    /// <summary>
    /// Validates the Pix authentication of a user on a flow action; the batch overload below
    /// differs only in lookup.
    /// </summary>
    public async Task<(ElectronicSignaturePixAuthentication, EvidencePixModel)> ValidatePixAuthenticationAsync(FlowAction flowAction, User user)
    {
        var pixAuthentication = await electronicSignatureAuthenticationRepository.SelectPixAuthByUserIdAndFlowActionIdAsync(user.Id, flowAction.Id);

        return await validatePixAuthenticationAsync(pixAuthentication, user);
    }

    public async Task<(ElectronicSignaturePixAuthentication, EvidencePixModel)> ValidatePixAuthenticationAsync(ElectronicSignatureBatch electronicSignatureBatch, User user)
    {
        var pixAuthentication = await electronicSignatureAuthenticationRepository.SelectPixAuthByUserIdAndElectronicSignatureBatchIdAsync(user.Id, electronicSignatureBatch.Id);

        return await validatePixAuthenticationAsync(pixAuthentication, user);
    }

    /// <summary>
    /// Refreshes the stored authentication from the gateway, then requires Pass and returns the
    /// payment data as signature evidence.
    /// </summary>
    private async Task<(ElectronicSignaturePixAuthentication, EvidencePixModel)> validatePixAuthenticationAsync(ElectronicSignaturePixAuthentication pixAuthentication, User user)
    {
        // The CPF is needed to filter payments by payer, so a user without an identifier cannot
        // pass.
        if (string.IsNullOrEmpty(user.Identifier))
            throw exception.Api(ErrorCodes.IDENTIFIER_REQUIRED);

        await fetchPixAuthenticationAsync(pixAuthentication, user.Identifier);

        // Status checks run after the refresh: Pending means nothing matched yet, WrongPayer means
        // another CPF paid, anything else except Pass means no usable payment.
        if (pixAuthentication.Status == ElectronicSignaturePixAuthenticationStatus.Pending)
            throw exception.Api(ErrorCodes.PIX_AUTHENTICATION_PENDING);

        if (pixAuthentication.Status == ElectronicSignaturePixAuthenticationStatus.WrongPayer)
            throw exception.Api(ErrorCodes.PIX_PAYMENT_DIVERGENT_CPF);

        if (pixAuthentication.Status != ElectronicSignaturePixAuthenticationStatus.Pass)
            throw exception.Api(ErrorCodes.PIX_PAYMENT_FOR_AUTHENTICATION_MISSING);

        // Every field is taken from the Pass state, which fetchPixAuthenticationAsync fills from
        // the matched payment.
        var evidencePix = new EvidencePixModel
        {
            ChargeId = pixAuthentication.ChargeId!,
            EndToEndId = pixAuthentication.EndToEndId!,
            PayerMessage = pixAuthentication.PayerMessage!,
            PaymentDate = pixAuthentication.PaymentDate!.Value,
            PixKey = pixAuthentication.PixKey!,
            QrCodeText = pixAuthentication.QrCodeText!
        };

        return (pixAuthentication, evidencePix);
    }

    /// <summary>
    /// Reads the charge status, then lists payments on that charge made from the signer's CPF, and
    /// sets Pass or WrongPayer accordingly.
    /// </summary>
    private async Task fetchPixAuthenticationAsync(ElectronicSignaturePixAuthentication pixAuthentication, string cpf)
    {
        CobrancaResponse chargeResponse;
        try
        {
            // Gateway errors are logged with the authentication id and returned as PIX_API_ERROR,
            // so gateway details do not reach the client.
            chargeResponse = await gerenciaNetService.ConsultarCobrancaAsync(pixAuthentication.ChargeId!);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"Error fetching pix authentication in gateway for ElectronicSignaturePixAuthentication {pixAuthentication.Id}");
            throw exception.Api(ErrorCodes.PIX_API_ERROR);
        }

        // ATIVA is the Pix status of a charge not yet paid, so nothing is looked up and the caller
        // gets PIX_AUTHENTICATION_PENDING.
        if (chargeResponse.Status == CobrancaStatus.ATIVA)
            throw exception.Api(ErrorCodes.PIX_AUTHENTICATION_PENDING);

        // The lookup window runs from creation minus the threshold to now plus the threshold: with
        // 5 minutes, created at 10:00 and checked at 10:20, the window is 09:55 to 10:25.
        var pixDateFilterTresholdInMinutes = electronicSignaturePixAuthenticationConfig.PixDateFilterTresholdInMinutes;

        var pixListRequest = new ConsultarPixRecebidosRequest
        {
            Inicio = pixAuthentication.CreationDate.AddMinutes(-pixDateFilterTresholdInMinutes),
            Fim = DateTimeOffset.Now.AddMinutes(pixDateFilterTresholdInMinutes),
            TxId = pixAuthentication.ChargeId!,
            Cpf = cpf
        };

        List<ReceivedPixModel> pix;
        try
        {
            pix = (await gerenciaNetService.ConsultarPixRecebidosAsync(pixListRequest)).Pix;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"Error fetching pix authentication in gateway for ElectronicSignaturePixAuthentication {pixAuthentication.Id}");
            throw exception.Api(ErrorCodes.PIX_API_ERROR);
        }

        // The list is already filtered by charge and CPF, so any entry means the signer paid; the
        // first one supplies the evidence.
        if (pix.Count > 0)
        {
            var pixPayment = pix.First();
            pixAuthentication.Status = ElectronicSignaturePixAuthenticationStatus.Pass;
            pixAuthentication.EndToEndId = pixPayment.EndToEndId;
            pixAuthentication.PayerMessage = pixPayment.InfoPagador;
            pixAuthentication.PaymentDate = pixPayment.Horario;
            pixAuthentication.UpdateDate = DateTimeOffset.Now;
        }
        else
        {
            // The charge is paid but nothing matched the signer's CPF, so someone else paid. The
            // count of invalid payments rises once per charge, and createPixAuthenticationOnGatewayAsync refuses
            // new charges once it reaches MaxOfInvalidPayments.
            if (chargeResponse.Status == CobrancaStatus.CONCLUIDA && pixAuthentication.Status != ElectronicSignaturePixAuthenticationStatus.WrongPayer)
            {
                pixAuthentication.Status = ElectronicSignaturePixAuthenticationStatus.WrongPayer;
                pixAuthentication.NumberOfInvalidPayments += 1;
                pixAuthentication.UpdateDate = DateTimeOffset.Now;
            }
        }

        // Saved before the refund job is queued, so the job sees the stored outcome.
        await dbContext.SaveChangesAsync();

        // Queued on every path that reaches this point, whether the payment matched or not.
        jobScheduler.Enqueue<IRefundPixPaymentJob>(j => j.RunAsync(pixAuthentication.ChargeId!, JobCancellationToken.Null));
    }

    /// <summary>
    /// Creates a new immediate Pix charge for the signer and stores its id, key, QR code and
    /// expiration, putting the authentication back to Pending.
    /// </summary>
    private async Task createPixAuthenticationOnGatewayAsync(ElectronicSignaturePixAuthentication pixAuthentication, User user, Document document)
    {
        var now = DateTimeOffset.Now;

        if (string.IsNullOrEmpty(user.Identifier))
            throw exception.Api(ErrorCodes.IDENTIFIER_REQUIRED);

        // Example: with MaxOfInvalidPayments 3, after three charges paid by other CPFs no new
        // charge is made.
        if (pixAuthentication.NumberOfInvalidPayments >= electronicSignaturePixAuthenticationConfig.MaxOfInvalidPayments)
            throw exception.Api(ErrorCodes.PIX_AUTHENTICATION_LIMIT_OF_INVALID_PAYMENTS_EXCEEDED);

        // Runs before the gateway call, so the transaction is recorded even if creating the charge
        // then fails.
        await transactionService.CreatePixAuthenticationAsync(document, user);

        var random = new Random();
        // The amount falls between 0.01 and MaxChargeAmount: with a maximum of 1.00 and NextDouble
        // 0.2, 0.2 × 0.99 + 0.01 = 0.208, sent as "0.21".
        var pixChargeValue = (random.NextDouble() * (electronicSignaturePixAuthenticationConfig.MaxChargeAmount - 0.01)) + 0.01;
        var pixRequest = new CobrancaImediataRequest
        {
            Calendario = new CalendarioModel { Expiracao = electronicSignaturePixAuthenticationConfig.PixExpirationMinutes * 60 },
            Devedor = new DevedorModel { Nome = user.Name!, Cpf = user.Identifier },
            Valor = new ValorModel { Original = $"{pixChargeValue.ToString("0.00", CultureInfo.InvariantCulture)}" }
        };

        CobrancaResponse chargeResponse;
        LocationQrCodeResponse locationResponse;
        try
        {
            chargeResponse = await gerenciaNetService.CobrancaImediataAsync(pixRequest);
            // The QR code text comes from the charge's location, so it needs the charge's Loc id
            // and must run after the charge is created.
            locationResponse = await gerenciaNetService.GerarQrCodeLocationAsync(chargeResponse.Loc.Id);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"Error generating pix authentication in gateway for Document {document.Id} and User {user.Id}");
            throw exception.Api(ErrorCodes.PIX_CHARGE_CREATION_ERROR);
        }

        pixAuthentication.UpdateDate = now;
        // Expiration uses the seconds the gateway returned, measured from the time taken at the
        // start of this method.
        pixAuthentication.ExpirationDate = now.AddSeconds(chargeResponse.Calendario.Expiracao);
        pixAuthentication.ChargeId = chargeResponse.Txid;
        pixAuthentication.PixKey = chargeResponse.ChavePix;
        pixAuthentication.QrCodeText = locationResponse.Qrcode;
        pixAuthentication.Status = ElectronicSignaturePixAuthenticationStatus.Pending;
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Signed-in code path: the phone is the one the action holds for this user, or else the
    /// login's "phone" claim.
    /// </summary>
    public async Task<SendAuthenticationCodeResponse> SendFlowActionAuthenticationCodeAsync(Guid flowActionId, bool resend, RecipientType recipientType, ClaimsPrincipal userClaims)
    {
        var flowAction = await flowActionRepository.SelectByIdAsync(flowActionId);
        var user = business.UserAgent();

        var phoneNumber = flowActionService.GetActionPhoneWithUserId(flowAction, user.Id) ?? userClaims.FindFirst("phone")?.Value;
        // Formatting characters are stripped so the stored number and its last digits are plain
        // digits.
        phoneNumber = phoneNumber.RemovePhoneFormatCharacters();

        var sendResponse = await sendAuthenticationCodeAsync(flowAction, user, phoneNumber, resend, recipientType);

        return sendResponse;
    }

    /// <summary>
    /// Public code path: the ticket gives the action and user, and the recipient type decides
    /// whether a phone or an e-mail is looked up.
    /// </summary>
    public async Task<SendAuthenticationCodeResponse> PublicSendAuthenticationCodeAsync(PublicSendAuthenticationCodeRequest request)
    {
        if (!request.FlowActionId.HasValue && flowActionTicketProvider.IsBatchActionTicket(request.Ticket))
        {
            throw exception.Api(ErrorCodes.FLOW_ACTION_BATCH_TICKET_NOT_ALLOWED);
        }

        var ticketData = await flowActionTicketProvider.DecodeFlowActionTicketForFlowActionAsync(request.Ticket, request.FlowActionId);

        // A ticket limited to digital signatures cannot ask for a code.
        exception.Assert(ticketData.DigitalSignatureOnly != true, ErrorCodes.ACTION_NOT_ALLOW_AUTHENTICATION_CODE);

        var flowAction = await flowActionRepository.SelectByIdAsync(ticketData.FlowActionId);
        var user = flowActionService.GetActionUser(flowAction, ticketData.RuleUserId);

        // Exactly one of phone and email is filled below, depending on the recipient type.
        string phone = null;
        string email = null;

        if (request.RecipientType == RecipientType.Email)
        {
            email = flowActionService.GetActionEmailAddress(flowAction, ticketData.RuleUserId);
        }
        else
        {
            // Falls back to the phone in the user's Grant ID account when the action holds none.
            phone = flowActionService.GetActionPhone(flowAction, ticketData.RuleUserId) ?? (await grantIdUserService.GetUserAsync(user.Subject)).Phone;
            phone = phone.RemovePhoneFormatCharacters();
        }

        var sendResponse = await sendAuthenticationCodeAsync(flowAction, user, phone, request.Resend, request.RecipientType, email);

        return sendResponse;
    }

    /// <summary>
    /// Batch code path: the code row is per user, batch and recipient type, and only the batch
    /// agent may receive it.
    /// </summary>
    public async Task<SendAuthenticationCodeResponse> SendElectronicSignatureBatchAuthenticationCodeAsync(ElectronicSignatureBatch batch, bool resend, RecipientType recipientType, ElectronicSignatureBatchArguments documentsBatch)
    {
        var doc = await documentRepository.SelectByIdAsync(documentsBatch.Documents[0].DocumentId);
        var user = await GetOrInitializeUserAsync(batch);

        Guid? firstSignRuleUserIdIfPossible = null;
        // The flow action must belong to the batch's first document, or FLOW_ACTION_MISSING is
        // thrown.
        var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == documentsBatch.Documents[0].FlowActionId);
        if (flowAction == null)
        {
            throw exception.Api(ErrorCodes.FLOW_ACTION_MISSING);
        }

        if (flowAction is SignRule signRule)
        {
            // Holds the member's SignRuleUser id, not the user id; it picks the member's e-mail
            // and is passed to the notification.
            firstSignRuleUserIdIfPossible = signRule.SignRuleUsers.FirstOrDefault(ru => ru.UserId == user.Id)?.Id;
        }

        var phoneNumber = flowActionService.GetActionPhoneWithUserId(flowAction, user.Id) ?? user.Phone;
        phoneNumber = phoneNumber.RemovePhoneFormatCharacters();

        var authenticationCode = await electronicSignatureAuthenticationRepository.SelectAuthCodeByUserIdAndElectronicSignatureBatchIdAsync(user.Id, batch.Id, recipientType);
        // Created and saved on first request so the send step can update it; code and expiration
        // are set there.
        if (authenticationCode == null)
        {
            authenticationCode = new ElectronicSignatureAuthenticationCode
            {
                UserId = user.Id,
                ElectronicSignatureBatchId = batch.Id,
                PhoneNumber = phoneNumber,
                RecipientType = recipientType
            };
            await dbContext.AddAsync(authenticationCode);
            await dbContext.SaveChangesAsync();
        }

        // Only e-mail codes need an address; other types pass null and keep the phone.
        string? email = recipientType == RecipientType.Email ? flowActionService.GetActionEmailAddress(flowAction, firstSignRuleUserIdIfPossible) : null;

        // The allowed-user list holds only the batch agent, so the user found above must be that
        // agent.
        var sendResponse = await sendAuthenticationCodeAsync(authenticationCode, new List<Guid> { batch.AgentId }, user, phoneNumber, email, resend, doc, flowAction, firstSignRuleUserIdIfPossible);

        return sendResponse;
    }

    /// <summary>
    /// Flow-action code path shared by the signed-in and public entries: finds or creates the code
    /// row per user, action and recipient type, then sends.
    /// </summary>
    private async Task<SendAuthenticationCodeResponse> sendAuthenticationCodeAsync(FlowAction flowAction, User user, string phoneNumber, bool resend, RecipientType recipientType, string? email = null)
    {
        var authenticationCode = await electronicSignatureAuthenticationRepository.SelectAuthCodeByUserIdAndFlowActionIdAsync(user.Id, flowAction.Id, recipientType);
        if (authenticationCode == null)
        {
            authenticationCode = new ElectronicSignatureAuthenticationCode
            {
                UserId = user.Id,
                FlowActionId = flowAction.Id,
                PhoneNumber = phoneNumber,
                EmailAddress = email,
                RecipientType = recipientType
            };
            await dbContext.AddAsync(authenticationCode);
            await dbContext.SaveChangesAsync();
        }

        // Signer actions allow one user, sign rules all their members; the send step checks the
        // user against this list.
        var allowedUserIds = getAllowedUserIdsForAuthentication(flowAction);

        var doc = await documentRepository.SelectByIdAsync(flowAction.DocumentId);

        Guid? firstSignRuleUserIdIfPossible = null;
        if (flowAction is SignRule signRule)
        {
            firstSignRuleUserIdIfPossible = signRule.SignRuleUsers.FirstOrDefault(ru => ru.UserId == user.Id)?.Id;
        }
        // The signed-in path names no address: an e-mail code goes to the action's (the rule member's) address, as in a batch.
        email ??= recipientType == RecipientType.Email ? flowActionService.GetActionEmailAddress(flowAction, firstSignRuleUserIdIfPossible) : null;

        var sendResponse = await sendAuthenticationCodeAsync(authenticationCode, allowedUserIds, user, phoneNumber, email, resend, doc, flowAction, firstSignRuleUserIdIfPossible);

        return sendResponse;
    }

    /// <summary>
    /// Checks limits, decides whether to issue a new code, records the send, builds the
    /// notification and queues its delivery.
    /// </summary>
    private async Task<SendAuthenticationCodeResponse> sendAuthenticationCodeAsync(ElectronicSignatureAuthenticationCode code, List<Guid> allowedUserIds, User user, string? phoneNumber, string? email, bool resend, Document doc, FlowAction flowAction, Guid? signRuleUserId = null)
    {
        // A paused document refuses codes before any count changes.
        if (doc.IsPaused)
            throw exception.Api(ErrorCodes.DOCUMENT_PAUSED);

        // Runs before any change, so a refused request leaves the code, counts and transactions
        // untouched.
        validateElectronicSignatureAuthenticationCodeRequest(code, allowedUserIds, phoneNumber, user);

        if (resend)
        {
            // On resend the code is only replaced when it would expire within the threshold: with
            // a threshold of 2 minutes, a code expiring in 1 minute is renewed, one expiring in 5
            // is sent again unchanged.
            if (code.ExpirationDate < DateTimeOffset.Now.AddMinutes(electronicSignatureAuthenticationCodeConfig.Value.NewCodeExpirationTreshold))
            {
                code.Code = generateCode();
                code.ExpirationDate = DateTimeOffset.Now.AddMinutes(electronicSignatureAuthenticationCodeConfig.Value.CodeValidityMinutes);
            }
        }
        else
        {
            // A fresh request always issues a new code and restarts its validity.
            code.Code = generateCode();
            code.ExpirationDate = DateTimeOffset.Now.AddMinutes(electronicSignatureAuthenticationCodeConfig.Value.CodeValidityMinutes);
        }

        // The destination on the row follows the latest request, so a changed phone or e-mail gets
        // the next message.
        if (code.PhoneNumber != phoneNumber)
            code.PhoneNumber = phoneNumber;

        if (code.EmailAddress != email)
            code.EmailAddress = email;

        // Counted before delivery, so queued messages count towards the limit whether or not they
        // arrive.
        code.NumberOfMessagesSent += 1;

        var notification = await notificationService.CreateElectronicSignatureAuthenticationCodeNotificationAsync(code, doc, flowAction, signRuleUserId);

        // SMS and WhatsApp sends each record a transaction; e-mail records none.
        if (code.RecipientType == RecipientType.Sms)
        {
            await transactionService.CreateSmsAuthenticationCodeAsync(doc, user);
        }
        else if (code.RecipientType == RecipientType.Whatsapp)
        {
            await transactionService.CreateWhatsappAuthenticationCodeAsync(doc, user);
        }

        await dbContext.AddAsync(notification);
        // The notification must be saved before queuing, since the job receives only its id.
        await dbContext.SaveChangesAsync();

        jobScheduler.Enqueue<INotifyJob>(j => j.RunSendAuthenticationCodeAsync(notification.Id, JobCancellationToken.Null, null, resend));

        // Only the last four digits go back: "11987654321" gives "4321"; a shorter number is
        // returned whole, and with no phone the value is null.
        return new SendAuthenticationCodeResponse { RecipientPhoneLastDigits = phoneNumber?.Substring(Math.Max(0, phoneNumber.Length - 4)), Email = email };
    }

    /// <summary>
    /// Rejects unknown recipient types, reached message or attempt limits, a missing phone for SMS
    /// or WhatsApp, and users outside the allowed list, in that order.
    /// </summary>
    private void validateElectronicSignatureAuthenticationCodeRequest(ElectronicSignatureAuthenticationCode code, List<Guid> allowedUserIds, string? phoneNumber, User user)
    {
        var availableTypes = new RecipientType[] { RecipientType.Sms, RecipientType.Email, RecipientType.Whatsapp };

        if (!availableTypes.Contains(code.RecipientType))
        {
            throw exception.Api(ErrorCodes.RECIPIENT_TYPE_NOT_DEFINED);
        }

        var isEmail = code.RecipientType == RecipientType.Email;
        
        if (code != null)
        {
            var config = electronicSignatureAuthenticationCodeConfig.Value;
            // Each channel has its own limit; any type other than e-mail and WhatsApp falls back
            // to the SMS limit.
            var maxMessage = code.RecipientType switch {
                RecipientType.Email => config.MaxEmails, 
                RecipientType.Whatsapp => config.MaxWhatsapps,
                _ => config.MaxSms
            };

            // Checked before the counter rises: with a limit of 3, the fourth send is refused.
            // Every channel reports MAX_SMS_EXCEEDED.
            if (code.NumberOfMessagesSent >= maxMessage)
            {
                throw exception.Api(ErrorCodes.MAX_SMS_EXCEEDED);
            }

            if (code.NumberOfAttempts >= electronicSignatureAuthenticationCodeConfig.Value.MaxAttempts)
            {
                // The error carries the channel name, so the message can say SMS, WhatsApp or
                // e-mail.
                throw exception.Api(ErrorCodes.MAX_ATTEMPTS_VALIDATION_CODE_EXCEEDED, getAuthenticationTypeMessageObject(code.RecipientType));
            }
        }

        // E-mail codes need no phone; SMS and WhatsApp need one.
        if (!isEmail && string.IsNullOrEmpty(phoneNumber))
        {
            throw exception.Api(ErrorCodes.USER_HAS_NO_PHONE);
        }

        validateAllowedUsersForElectronicSignature(allowedUserIds, user);
    }

    /// <summary>
    /// Checks a code typed by the user for a flow action; SMS is assumed when no recipient type is
    /// given.
    /// </summary>
    public async Task<ElectronicSignatureAuthenticationCode> ValidateCodeAsync(Guid userId, FlowAction flowAction, string code, RecipientType recipientType = RecipientType.Sms)
    {
        var authenticationCode = await electronicSignatureAuthenticationRepository.SelectAuthCodeByUserIdAndFlowActionIdAsync(userId, flowAction.Id, recipientType);

        return await validateCodeAsync(authenticationCode, code, recipientType);
    }

    public async Task<ElectronicSignatureAuthenticationCode> ValidateCodeAsync(Guid userId, ElectronicSignatureBatch electronicSignatureBatch, string code, RecipientType recipientType = RecipientType.Sms)
    {
        var authenticationCode = await electronicSignatureAuthenticationRepository.SelectAuthCodeByUserIdAndElectronicSignatureBatchIdAsync(userId, electronicSignatureBatch.Id, recipientType);

        return await validateCodeAsync(authenticationCode, code, recipientType);
    }

    /// <summary>
    /// Channel name placed in validation errors; any type except e-mail and WhatsApp shows "SMS".
    /// </summary>
    private object getAuthenticationTypeMessageObject(RecipientType recipientType)
    {
        var message = recipientType switch
        {
            RecipientType.Email => "e-mail",
            RecipientType.Whatsapp => "Whatsapp",
            _ => "SMS"
        };

        return new { Message = message };
    }

    /// <summary>
    /// Refuses a missing code row, used-up attempts or an expired code, then counts the attempt and
    /// compares the code.
    /// </summary>
    private async Task<ElectronicSignatureAuthenticationCode> validateCodeAsync(ElectronicSignatureAuthenticationCode authenticationCode, string code, RecipientType recipientType)
    {
        var type = getAuthenticationTypeMessageObject(recipientType);
        
        if (authenticationCode == null)
            throw exception.Api(ErrorCodes.VALIDATION_CODE_NOT_FOUND, type);

        if (authenticationCode.NumberOfAttempts >= electronicSignatureAuthenticationCodeConfig.Value.MaxAttempts)
            throw exception.Api(ErrorCodes.MAX_ATTEMPTS_VALIDATION_CODE_EXCEEDED, type);

        if (authenticationCode.ExpirationDate < DateTimeOffset.Now)
            throw exception.Api(ErrorCodes.VALIDATION_CODE_EXPIRED, type);

        // The attempt is saved before comparing, so a wrong code uses one up: with MaxAttempts 3,
        // a fourth try is refused even with the right code.
        authenticationCode.NumberOfAttempts += 1;
        await dbContext.SaveChangesAsync();

        // Whitespace around the typed code is trimmed; a mismatch reports the same error as a
        // missing code.
        if (authenticationCode.Code != code.Trim())
            throw exception.Api(ErrorCodes.VALIDATION_CODE_NOT_FOUND, type);

        return authenticationCode;
    }

    /// <summary>
    /// Any flow action other than a signer or a sign rule throws NotSupportedException.
    /// </summary>
    private List<Guid> getAllowedUserIdsForAuthentication(FlowAction flowAction)
    {
        var allowedUserIds = flowAction switch
        {
            Entities.Signer signer => new List<Guid> { signer.UserId },
            SignRule signRule => signRule.SignRuleUsers.ConvertAll(ru => ru.UserId),
            _ => throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}")
        };

        return allowedUserIds;
    }

    /// <summary>
    /// Loads the flow action, optionally with its document and subscription, and throws NOT_ALLOWED
    /// unless the user is one of its allowed users.
    /// </summary>
    private async Task<FlowAction> getFlowActionAndValidateAllowedUsersAsync(Guid flowActionId, User user, bool includeDocumentAndSubscription = false)
    {
        var flowAction = await flowActionRepository.SelectByIdAsync(flowActionId, includeDocumentAndSubscription);
        var allowedUserIds = getAllowedUserIdsForAuthentication(flowAction);
        validateAllowedUsersForElectronicSignature(allowedUserIds, user);
        return flowAction;
    }

    private void validateAllowedUsersForElectronicSignature(List<Guid> allowedUserIds, User user)
    {
        if (!allowedUserIds.Any(userId => userId == user.Id))
            throw exception.Api(ErrorCodes.NOT_ALLOWED);
    }

    /// <summary>
    /// Draws the numeric code from a secure random generator within the configured token range.
    /// </summary>
    private string generateCode()
    {
        var safeRandom = new Melsano.Pki.SecureRandom();
        return safeRandom.Next(Constants.AuthenticationCode.TokenMinValue, Constants.AuthenticationCode.TokenMaxValue).ToString();
    }

    /// <summary>
    /// Returns the logged agent when it is the batch agent; otherwise switches the business context
    /// to the batch agent and returns that user.
    /// </summary>
    public async Task<User> GetOrInitializeUserAsync(DocumentBatch batch)
    {
        var userAgent = business.UserAgentIfAny();
        if (userAgent != null && userAgent.Id == batch.AgentId)
        {
            return userAgent;
        }
        // After this call, later UserAgent calls in the same request return the batch agent.
        await business.InitializeAsync(batch.Agent, null);
        return business.UserAgent();
    }
}
