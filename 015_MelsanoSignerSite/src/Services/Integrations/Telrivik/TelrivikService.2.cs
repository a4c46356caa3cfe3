/*
 * Runs a signer's TelriVik signing session from start to stored signature. StartSignatureAsync
 * checks the flow action and works out where the seal goes. That can be a pre-positioned mark, the
 * caller's position, a default grid slot or no placement at all. It then either opens a new
 * session or refreshes the stamp placement of the existing one. TelriVik later redirects to the
 * callback URL built here. ReceiveCallbackAsync checks that the local session is still Active,
 * then either marks it Failed or turns the signed file into a completed signature and marks it
 * Completed. The local row and the TelriVik session share one generated code, which every later
 * lookup uses.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Telrivik;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Integrations.Telrivik.Abstractions;
using Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Utilities;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Pdfs;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Controllers.Api;
using Melsano.Signer.Site.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.Integrations.Telrivik;

/// <summary>
/// Starts, resumes and finishes a signer's TelriVik signing session, and reports its status.
/// </summary>
public class TelrivikService
{
    private readonly ITelrivikClient telrivikClient;
    private readonly DocumentService documentService;
    private readonly DocumentRepository documentRepository;
    private readonly ExceptionBuilder exception;
    private readonly FlowActionRepository flowActionRepository;
    private readonly BlobStorage blobStorage;
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly SignerTelrivikSessionRepository signerTelrivikSessionRepository;
    private readonly ILogger<TelrivikService> logger;
    private readonly AppDbContext appDbContext;
    private readonly SubscriptionService subscriptionService;

    /// <summary>
    /// Read once from options in the constructor; only its DisableAutomaticSignaturePositioning
    /// flag is used in this class.
    /// </summary>
    private readonly VisualRepresentationConfig visualRepresentationConfig;

    /// <summary>
    /// Seal size in points, shared by the centering math in toStampOptions and by the slot grid in
    /// getDefaultStampOptions.
    /// </summary>
    private const double TelrivikSealWidthPoints = 220d;
    private const double TelrivikSealHeightPoints = 22d;

    public TelrivikService(
        ITelrivikClient telrivikClient,
        DocumentService documentService,
        DocumentRepository documentRepository,
        ExceptionBuilder exception,
        FlowActionRepository flowActionRepository,
        BlobStorage blobStorage,
        IHttpContextAccessor httpContextAccessor,
        SignerTelrivikSessionRepository signerTelrivikSessionRepository,
        ILogger<TelrivikService> logger,
        AppDbContext appDbContext,
        SubscriptionService subscriptionService,
        IOptions<VisualRepresentationConfig> visualRepresentationConfig)
    {
        this.telrivikClient = telrivikClient;
        this.documentService = documentService;
        this.documentRepository = documentRepository;
        this.exception = exception;
        this.flowActionRepository = flowActionRepository;
        this.blobStorage = blobStorage;
        this.httpContextAccessor = httpContextAccessor;
        this.signerTelrivikSessionRepository = signerTelrivikSessionRepository;
        this.logger = logger;
        this.appDbContext = appDbContext;
        this.subscriptionService = subscriptionService;
        this.visualRepresentationConfig = visualRepresentationConfig.Value;
    }

    /// <summary>
    /// Returns the session code, URL and local status for the signer. An existing not-failed
    /// session for the same flow action and user is reused rather than opening a second one, so
    /// calling this again resumes the session.
    /// </summary>
    public async Task<TelrivikSessionModel> StartSignatureAsync(StartTelrivikSessionRequest request, Guid userId)
    {
        var flowAction = await flowActionRepository.SelectByIdAsync(request.FlowActionId, false, true);

        // Only an Active flow action can start or resume a session; any other status throws before
        // anything is read from TelriVik.
        if (flowAction.Status != Api.ActionStatus.Active)
            throw exception.Api(ErrorCodes.OPERATION_NOT_PERMITED_BY_ACTION_STATUS);

        // Only a Signer flow action with AllowTelrivikSignature set may sign through TelriVik.
        if (flowAction is not Entities.Signer signer || !signer.AllowTelrivikSignature)
            exception.Assert(false, ErrorCodes.TELRIVIK_SIGNATURE_NOT_ALLOWED);

        // The user must be one of the flow action's users. The matched user, not just the userId,
        // is what the session is looked up and stored against.
        var flowActionUser = flowAction.GetUsers().FirstOrDefault(u => u.Id == userId)
            ?? throw exception.Api(ErrorCodes.USER_NOT_FOUND);

        // A pre-positioned mark of this flow action that isn't yet ready to be stamped wins over
        // whatever positions the caller sent. It replaces the request's list with that single
        // mark.
        var prePositionedMark = flowAction.DocumentMarks
            .Where(dm => dm.IsPrePositioned && dm.FlowActionId == flowAction.Id && !dm.IsReadyToBeStamped)
            .FirstOrDefault();
        if (prePositionedMark != null)
        {
            request.SignaturePositions = new List<DocumentMarkPositionModel>
            {
                new()
                {
                    PageNumber = prePositionedMark.PageNumber,
                    TopLeftX = prePositionedMark.TopLeftX,
                    TopLeftY = prePositionedMark.TopLeftY,
                    Width = prePositionedMark.Width,
                    Height = prePositionedMark.Height,
                }
            };
        }

        var document = await documentRepository.SelectByIdAsync(flowAction.DocumentId, false, false);

        // Default positioning applies only when no position is known at this point, the
        // configuration doesn't disable it and the subscription has visual representation enabled.
        // The subscription lookup is skipped when either earlier test fails.
        var applyDefaultPositioning = !(request.SignaturePositions?.Any() ?? false)
            && !visualRepresentationConfig.DisableAutomaticSignaturePositioning
            && await subscriptionService.GetVisualRepresentationEnabledAsync(document.SubscriptionId);

        // The index is the number of TelriVik signatures already on the document, so each new default
        // seal gets the next free slot.
        var telrivikIndex = applyDefaultPositioning ? countTelrivikSignatures(document) : 0;

        // Failed sessions are ignored by this lookup, so after a failure the next call opens a
        // fresh session.
        var signerTelrivikSession = await signerTelrivikSessionRepository.SelectNotFailedByFlowActionIdAsync(request.FlowActionId, flowActionUser.Id);

        TelrivikSession? session = null;

        if (signerTelrivikSession == null)
        {
            (session, signerTelrivikSession) = await createNewSessionAsync(flowAction, flowActionUser, request, document, applyDefaultPositioning, telrivikIndex);
        }
        else
        {
            // On resume the placement is recomputed against the file TelriVik holds for the
            // session's first document, not against a freshly loaded file.
            var telrivikData = await telrivikClient.GetSessionDataAsync(signerTelrivikSession.Code);
            var telrivikDoc = telrivikData.Documents.First();

            // SingleOrDefault throws if more than one position was sent. No position gives null,
            // which leads to the default slot or to no stamp options.
            var chosenPosition = request.SignaturePositions?.SingleOrDefault();
            var stampOptions = toStampOptions(chosenPosition, telrivikDoc.File.Content, applyDefaultPositioning, telrivikIndex);

            // The session is updated only when the computed placement differs from the one TelriVik
            // holds, which avoids a remote update on every resume.
            if (!RuntimeUtils.AreEqualsNullable(stampOptions, telrivikDoc.StampOptions))
            {
                telrivikDoc.StampOptions = stampOptions;
                telrivikData = await telrivikClient.UpdateSessionAsync(telrivikData);
            }

            session = telrivikClient.BuildSessionFromCode(signerTelrivikSession.Code);
        }

        // Status comes from the local session record, not from TelriVik.
        return new TelrivikSessionModel
        {
            Code = session.Code,
            Url = session.Uri.ToString(),
            Status = signerTelrivikSession.Status
        };
    }

    /// <summary>
    /// Opens a new TelriVik session for the next file to sign and stores it locally only after TelriVik
    /// accepted it.
    /// </summary>
    private async Task<(TelrivikSession, SignerTelrivikSession)> createNewSessionAsync(FlowAction flowAction, User flowActionUser, StartTelrivikSessionRequest startRequest, Document document, bool applyDefaultPositioning, int telrivikIndex)
    {
        // Only the stream of the next file to sign is used. It is copied to a byte array because
        // the same bytes are checked, sent to TelriVik and measured for stamp placement.
        var (_, docFilesStream) = await documentService.GetNextFileToSignAsync(document);
        var pdfBytes = docFilesStream.ToArray();
        // TelriVik receives the raw bytes, so anything that isn't a PDF is rejected before the session
        // is opened.
        exception.Assert(PdfStructureUtils.IsPdf(pdfBytes), ErrorCodes.DOCUMENT_INVALID);

        // The success and error redirects both point to /telrivik-callback on the scheme and host
        // of the current request, so this needs an active HTTP context.
        var request = httpContextAccessor.HttpContext.Request;
        var callbackBaseUrl = new UriBuilder($"{request.Scheme}://{request.Host}/")
            .AddPathSegment("/telrivik-callback")
            .Uri.ToString();

        // The same generated code identifies the session both locally and in TelriVik.
        var code = Guid.NewGuid().ToString();
        // Created before the payload so that its Id can be written into the document metadata.
        var signerTelrivikSession = new SignerTelrivikSession(flowAction, flowActionUser, code);

        var chosenPosition = startRequest.SignaturePositions?.SingleOrDefault();

        var telrivikSessionData = new TelrivikSessionData
        {
            Code = code,
            Cpf = flowActionUser.Identifier,
            Name = document.Name,
            RedirectOnSuccessUrl = callbackBaseUrl,
            RedirectOnErrorUrl = callbackBaseUrl,
            Documents = new List<TelrivikDocumentData>
            {
                new()
                {
                    // completeSignatureAsync later parses back this Id and the flowActionId
                    // metadata. documentVersionTimestamp carries the signed document's Timestamp
                    // bytes as hyphen-separated hex text.
                    Id = document.Id.ToString(),
                    FileName = document.Filename,
                    Description = document.Name,
                    Metadata = new Dictionary<string, string>
                    {
                        ["signerTelrivikSessionId"] = signerTelrivikSession.Id.ToString(),
                        ["flowActionId"] = flowAction.Id.ToString(),
                        ["documentId"] = document.Id.ToString(),
                        ["dateStarted"] = DateTime.UtcNow.ToString("o"),
                        ["documentVersionTimestamp"] = BitConverter.ToString(document.SignedDocument.Timestamp),
                    },
                    File = TelrivikFile.FromBytes(pdfBytes),
                    StampOptions = toStampOptions(chosenPosition, pdfBytes, applyDefaultPositioning, telrivikIndex),
                }
            },
        };

        // If this throws, nothing is added locally, so the next start call opens a new session
        // rather than resuming one.
        var session = await telrivikClient.StartSessionAsync(telrivikSessionData);

        signerTelrivikSessionRepository.Add(signerTelrivikSession);
        await appDbContext.SaveChangesAsync();

        return (session, signerTelrivikSession);
    }

    // When no position is supplied, the seal placement is left to TelriVik unless
    // default positioning is applied.
    private TelrivikStampOptions? toStampOptions(DocumentMarkPositionModel? position, byte[] pdf, bool applyDefaultPositioning = false, int telrivikIndex = 0)
    {
        if (position == null)
            return applyDefaultPositioning ? getDefaultStampOptions(pdf, telrivikIndex) : null;

        // A mark without a page number is treated as page 1.
        var pageNumber = position.PageNumber ?? 1;
        var totalPages = PdfStructureUtils.GetPageCount(pdf);
        // Pages are 1-based, and page 1 is accepted only for a single-page PDF, since TelriVik page
        // numbers are taken as pageNumber - 1 below.
        exception.Assert(pageNumber > 1 || totalPages == 1, ErrorCodes.UNABLE_TO_MAKE_VISUAL_REPRESENTATION);

        // Y is computed by subtracting from the page height, so the mark's TopLeftY is flipped
        // against the height of its own page.
        var pageHeight = PdfStructureUtils.GetPageSize(pdf, pageNumber).height;

        // TelriVik seals are anchored in the top-left corner, so the seal is
        // centered over the given mark:
        //  - horizontal: TopLeftX + (Width - 220) / 2
        //  - vertical:   PageHeight - TopLeftY - (Height + 22) / 2
        var x = position.TopLeftX + (position.Width - TelrivikSealWidthPoints) / 2d;
        // Example: a 300x60 mark at TopLeftX 100 and TopLeftY 100 on an 842-point-high page gives
        // x = 100 + (300 - 220) / 2 = 140 and y = 842 - 100 - (60 + 22) / 2 = 701.
        var y = pageHeight - position.TopLeftY - (position.Height + TelrivikSealHeightPoints) / 2d;

        // On a multi-page PDF the page sent is pageNumber - 1, so a mark on page 3 gives 2.
        // Negative coordinates are clamped to 0, and Convert.ToInt32 rounds the rest to the
        // nearest integer.
        return new TelrivikStampOptions
        {
            Page = totalPages == 1 ? 1 : pageNumber - 1,
            X = Convert.ToInt32(Math.Max(0, x)),
            Y = Convert.ToInt32(Math.Max(0, y)),
        };
    }

    // Counts the signers and sign rule users that already signed via TelriVik,
    // so each default-positioned seal takes its own slot.
    private static int countTelrivikSignatures(Document document)
    {
        var telrivikRecipients = document.FlowActions.OfType<Entities.Signer>().Count(s => s.SignedViaTelrivik);

        var telrivikSigners = document.FlowActions.OfType<SignRule>()
            .SelectMany(r => r.SignRuleUsers)
            .Count(u => u.SignedViaTelrivik);

        return telrivikRecipients + telrivikSigners;
    }

    /// <summary>
    /// Places the seal in a grid that starts one mmInPts from the page origin. The grid fills
    /// columns left to right, then rows, and telrivikIndex picks the slot.
    /// </summary>
    private TelrivikStampOptions getDefaultStampOptions(byte[] pdf, int telrivikIndex)
    {
        const double mmInPts = 28.347476094276093;
        const double sealWidth = TelrivikSealWidthPoints;
        const double sealHeight = TelrivikSealHeightPoints;
        // The seal width plus a 0.3 * mmInPts gap, about 228.50 points between column starts;
        // yStep below is likewise the seal height plus the same gap, about 30.50 points.
        const double spacing = sealWidth + (0.3 * mmInPts);

        var totalPages = PdfStructureUtils.GetPageCount(pdf);
        // With more than one page, the page width is measured on the last page.
        var bodyPageNumber = totalPages > 1 ? totalPages : 1;
        var pageWidth = PdfStructureUtils.GetPageSize(pdf, bodyPageNumber).width;

        var margin = 1 * mmInPts;
        var baseX = margin;
        var baseY = margin;
        var yStep = sealHeight + (0.3 * mmInPts);

        var availableWidth = Math.Max(0, pageWidth - (2 * margin));
        // Two columns are used only when the width left after both margins fits two 220-point
        // seals plus one gap, about 448.5 points. A 595-point-wide page leaves about 538.3 points
        // and gets 2 columns.
        var colsTotal = availableWidth >= (440 + (0.3 * mmInPts)) ? 2 : 1;
        // floor((3.33 * mmInPts + 0.3 * mmInPts) / yStep) = floor(102.90 / 30.50) = 3 rows, so two
        // columns give 6 slots.
        var rowsMax = Math.Max(1, (int)Math.Floor((3.33 * mmInPts + (0.3 * mmInPts)) / yStep));
        var maxSlots = colsTotal * rowsMax;

        // Indexes past the last slot are clamped to it. For example, index 7 with 6 slots uses
        // slot 5, so extra seals stack on the last slot instead of leaving the grid.
        var colorIndex = Math.Min(telrivikIndex, maxSlots - 1);

        if (telrivikIndex >= maxSlots)
        {
            logger.LogWarning("TelriVik default positioning grid is full ({MaxSlots} slots); signature index {Index} will overlap the last slot.", maxSlots, telrivikIndex);
        }

        // With 2 columns, index 3 gives column 1 and row 1. That is X = 28.35 + 228.50 ≈ 257 and Y
        // = 28.35 + 30.50 ≈ 59 after rounding.
        var colorCol = colorIndex % colsTotal;
        var colorRow = colorIndex / colsTotal;

        var positionX = baseX + (colorCol * spacing);
        var positionY = baseY + (colorRow * yStep);

        // Page is -1 for a multi-page PDF and 1 for a single-page one.
        return new TelrivikStampOptions
        {
            Page = totalPages > 1 ? -1 : 1,
            X = Convert.ToInt32(positionX),
            Y = Convert.ToInt32(positionY),
        };
    }

    /// <summary>
    /// Handles TelriVik's redirect. Only a session that is still Active is processed, and a failure
    /// just marks it Failed.
    /// </summary>
    public async Task ReceiveCallbackAsync(string code, bool success)
    {
        // The TelriVik data and the local session must both exist, and the local session must
        // still be Active, before either outcome is handled. A repeated callback for a finished
        // session throws here.
        var telrivikData = await telrivikClient.GetSessionDataAsync(code);
        exception.Assert(telrivikData != null, ErrorCodes.UNEXPECTED_ERROR);

        var signerSession = await signerTelrivikSessionRepository.GetByCodeAsync(code);
        exception.Assert(signerSession != null, ErrorCodes.UNEXPECTED_ERROR);
        exception.Assert(signerSession.IsActive, ErrorCodes.TELRIVIK_SIGNATURE_SESSION_NOT_ACTIVE);

        if (!success)
        {
            // Returns false when the session already left Active, for example through a concurrent
            // cancellation, and in that case only a warning is logged.
            var markedFailed = await signerTelrivikSessionRepository.TryMarkFailedAsync(signerSession.Id, DateTime.UtcNow);
            if (!markedFailed)
            {
                logger.LogWarning("TelriVik session {Code} was no longer Active by the time its failure callback was processed", code);
            }
            return;
        }

        // A session is created with a single document, so anything that isn't
        // exactly one is an unexpected payload.
        exception.Assert(telrivikData.Documents != null && telrivikData.Documents.Count == 1, ErrorCodes.UNEXPECTED_ERROR);
        // If the document doesn't report IsSigned, the callback throws and the local session stays
        // Active.
        exception.Assert(telrivikData.Documents.All(d => d.IsSigned()), ErrorCodes.DOCUMENT_HAS_NO_SIGNED_FILE);

        var user = signerSession.User;
        // The signature is stored before the session is marked Completed; if this throws, the
        // session is left Active.
        await completeSignatureAsync(telrivikData, user);

        var markedCompleted = await signerTelrivikSessionRepository.TryMarkCompletedAsync(signerSession.Id, DateTime.UtcNow);
        if (!markedCompleted)
        {
            logger.LogWarning("TelriVik session {Code} was no longer Active by the time its success callback finished signing the document", code);
        }
    }

    /// <summary>
    /// Turns the signed file returned by TelriVik into a completed signature for the flow action named
    /// in the session metadata.
    /// </summary>
    private async Task<CompleteSignatureResponse> completeSignatureAsync(TelrivikSessionData data, User user)
    {
        if (data.Documents.Count > 1)
        {
            logger.LogCritical("Multiple documents found in TELRIVIK session data for code {Code}. This scenario is not supported.", data.Code);
            throw exception.Api(ErrorCodes.TELRIVIK_MULTIPLE_DOCUMENTS_NOT_SUPPORTED);
        }

        var telrivikDoc = data.Documents.FirstOrDefault();

        exception.Assert(telrivikDoc?.IsSigned() ?? false, ErrorCodes.UNEXPECTED_ERROR);
        // The document Id and the flowActionId metadata are the values written in
        // createNewSessionAsync; a missing or malformed value fails with UNEXPECTED_ERROR.
        exception.Assert(Guid.TryParse(telrivikDoc!.Id, out var documentId), ErrorCodes.UNEXPECTED_ERROR);

        exception.Assert(telrivikDoc.Metadata != null, ErrorCodes.UNEXPECTED_ERROR);
        exception.Assert(telrivikDoc.Metadata.ContainsKey("flowActionId"), ErrorCodes.UNEXPECTED_ERROR);
        exception.Assert(Guid.TryParse(telrivikDoc.Metadata["flowActionId"], out var flowActionId), ErrorCodes.UNEXPECTED_ERROR);
        exception.Assert(telrivikDoc.Metadata.ContainsKey("documentVersionTimestamp"), ErrorCodes.UNEXPECTED_ERROR);

        var callbackArg = new SignatureCallbackArgument
        {
            DocumentId = documentId,
            FlowActionId = flowActionId,
            SignedDocumentTimestamp = telrivikDoc.Metadata["documentVersionTimestamp"],
        };

        var document = await documentRepository.SelectByIdAsync(documentId, false, false);
        exception.Assert(document != null, ErrorCodes.DOCUMENT_NOT_FOUND);

        var flowAction = document.FlowActions.FirstOrDefault(fa => fa.Id == flowActionId);
        exception.Assert(flowAction != null, ErrorCodes.FLOW_ACTION_NOT_FOUND);

        // A flow action that is already Completed returns success without storing anything, so a
        // repeated completion doesn't sign twice.
        if (flowAction!.Status == Api.ActionStatus.Completed)
            return new CompleteSignatureResponse { Success = true };

        exception.Assert(flowAction.Status == Api.ActionStatus.Active, ErrorCodes.OPERATION_NOT_PERMITED_BY_ACTION_STATUS);

        // Falls back to the session's user when that user isn't among the flow action's users.
        var signUser = flowAction.GetUsers().FirstOrDefault(u => u.Id == user.Id) ?? user;

        var dto = CompleteSignatureDto.FromSignedFile(document, telrivikDoc.SignedFile.Content, callbackArg, signUser);
        // The signer was identified by TelriVik, so the certificate identifier is accepted and the
        // signature is flagged as made via TelriVik, which later counts toward default seal slots.
        dto.TrustCertificateIdentifier = true;
        // Together with the trusted certificate identifier, this is the flag that
        // countTelrivikSignatures reads when sizing later default slots.
        dto.SignedViaTelrivik = true;
        return await documentService.CompleteDocumentSignatureAsync(dto);
    }

    /// <summary>
    /// Reports a session's code, URL and local status. The local lookup is checked only after the
    /// session has been built from the code.
    /// </summary>
    public async Task<TelrivikSessionModel> GetSessionAsync(string code)
    {
        var signerSession = await signerTelrivikSessionRepository.GetByCodeAsync(code);
        var session = telrivikClient.BuildSessionFromCode(code);

        exception.Assert(signerSession != null, ErrorCodes.UNEXPECTED_ERROR);

        return new TelrivikSessionModel
        {
            Code = session.Code,
            Url = session.Uri.ToString(),
            Status = signerSession!.Status
        };
    }
}
