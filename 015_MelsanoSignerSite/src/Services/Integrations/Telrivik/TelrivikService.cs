namespace Melsano.Signer.Site.Services.Integrations.Telrivik;

using Melsano.Pki;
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
using Melsano.Signer.Site.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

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
    private readonly SignatureSheetService signatureSheetService;
    private readonly ClickwrapConsentService clickwrapConsentService;
    private readonly IOptions<TelrivikConfig> telrivikConfig;
    private const string ConsentMetadataKey = "consent";

    /// <summary>
    /// Constructor for the TelrivikService
    /// </summary>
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
        SignatureSheetService signatureSheetService,
        ClickwrapConsentService clickwrapConsentService,
        IOptions<TelrivikConfig> telrivikConfig
        )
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
        this.signatureSheetService = signatureSheetService;
        this.subscriptionService = subscriptionService;
        this.clickwrapConsentService = clickwrapConsentService;
        this.telrivikConfig = telrivikConfig;
    }

    /// <summary>
    /// Starts a signature session for a document
    /// </summary>
    public async Task<TelrivikSessionModel> StartSignatureAsync(StartTelrivikSessionRequest request, Guid userId)
    {
        var flowAction = await flowActionRepository.SelectByIdAsync(request.FlowActionId, false, true);

        if (flowAction.Status != ActionStatus.Pending)
            throw exception.Api(ErrorCodes.DocumentNotInPendingState);

        exception.Assert(flowAction is Entities.Signer signer && signer.AllowTelrivikSignature, ErrorCodes.TelrivikSignatureNotAllowed);

        var user = flowAction.GetUsers().FirstOrDefault(u => u.Id == userId)
            ?? throw exception.Api(ErrorCodes.UserNotFoundException);

        var document = await documentRepository.SelectByIdAsync(flowAction.DocumentId, false, false);

        // This checks only the positions the frontend sent, before the mark fallback below fills
        // them in.
        await documentService.RejectSignerPositionsIfBlockedAsync(document, request.SignaturePositions, request.SignatureInitialsPositions);

        if (request.SignaturePositions?.Any() != true)
        {
            /// fallback to the pre-positioned or auto-positioned mark if no signature positions were sent by the frontend.
            /// We take the first based on the order of document mark creation, which corresponds to the order of the flow.
            var mark = flowAction.DocumentMarks
                .Where(dm => dm.FlowActionId == flowAction.Id && !dm.IsReadyToBeStamped && dm.Type == DocumentMarkType.SignatureMark)
                .OrderByDescending(dm => dm.IsPrePositioned)
                .FirstOrDefault(dm => dm.IsPrePositioned || dm.IsAutoPositioned);

            // With no usable mark the positions stay empty, and default positioning may apply
            // instead.
            if (mark is not null)
            {
                request.SignaturePositions =
                [
                    new DocumentMarkPositionModel
                    {
                        PageNumber = mark.PageNumber,
                        TopLeftX = mark.TopLeftX,
                        TopLeftY = mark.TopLeftY,
                        Width = mark.Width,
                        Height = mark.Height
                    }
                ];
            }
        }

        var consent = await clickwrapConsentService.ResolveAndValidateAsync(document, user, isTicketContext: !string.IsNullOrEmpty(request.Ticket), ClickwrapSigningPath.Certificate, request.Consent);

        // Default placement needs all three: no position after the mark fallback, automatic
        // positioning not set to None, and visual representation enabled for the subscription.
        var applyDefaultPositioning = request.SignaturePositions?.Any() != true
            && await subscriptionService.GetAutomaticSignaturePositioningAsync(document) != AutomaticSignaturePositioningModes.None
            && await subscriptionService.GetVisualRepresentationEnabledAsync(document.SubscriptionId);

        // Previous Telrivik signatures on the document pick the next free grid slot. The index is only
        // read when default positioning applies.
        var telrivikIndex = applyDefaultPositioning ? countTelrivikSignatures(document) : 0;

        // Only a session that has not failed, for this flow action and this user, is reused.
        var signerTelrivikSession = await signerTelrivikSessionRepository.SelectNotFailedByFlowActionIdAsync(request.FlowActionId, user.Id);

        TelrivikSession telrivikSession = null;

        TelrivikSessionData sessionData = null;

        if (signerTelrivikSession is not null)
        {
            sessionData = await telrivikClient.GetSessionDataAsync(signerTelrivikSession.Code);

            // Sessions created here always carry exactly one document. First throws if Telrivik
            // returns none.
            var doc = sessionData.Documents.First();

            // SingleOrDefault throws when more than one signature position is sent.
            if (!fitsSessionFile(request.SignaturePositions?.SingleOrDefault(), doc.File.Content))
            {
                // The document was regenerated (e.g. the signature sheet) after the session was started,
                // so the signature positions are pages that no longer exist. Require a new session.
                await signerTelrivikSessionRepository.TryMarkCancelledAsync(signerTelrivikSession.Id, DateTime.UtcNow);

                signerTelrivikSession = null;
            }
        }

        if (signerTelrivikSession is null)
        {
            (telrivikSession, signerTelrivikSession) = await createNewSessionAsync(flowAction, user, request, document, applyDefaultPositioning, telrivikIndex, consent);
        }
        else
        {
            var sessionDoc = sessionData.Documents.First();

            // This writes into the session's metadata in place, so the update below sends the new
            // consent.
            var consentChanged = setConsentMetadata(sessionDoc.Metadata, consent);

            var position = request.SignaturePositions?.SingleOrDefault();

            var newStampOptions = toStampOptions(position, sessionDoc.File.Content, applyDefaultPositioning, telrivikIndex, footnotePageOf(document));

            // Telrivik is called only when consent or stamp placement actually changed. Otherwise the
            // session is reused untouched.
            if (consentChanged || !RuntimeUtils.AreEqualsNullable(newStampOptions, sessionDoc.StampOptions))
            {
                sessionDoc.StampOptions = newStampOptions;

                sessionData = await telrivikClient.UpdateSessionAsync(sessionData);
            }

            // The URL of a reused session is built from the stored code without calling Telrivik.
            telrivikSession = telrivikClient.BuildSessionFromCode(signerTelrivikSession.Code);
        }

        return new()
        {
            Code = telrivikSession.Code,
            Url = telrivikSession.Uri.ToString(),
            Status = signerTelrivikSession.Status
        };
    }

    /// <summary>
    /// Starts a new TelriVik Web Flow session for the document at its current version and
    /// persists its own tracking row.
    /// </summary>
    /// <returns>The created TelriVik session and its tracking row.</returns>
    private async Task<(TelrivikSession, SignerTelrivikSession)> createNewSessionAsync(FlowAction flowAction, Entities.User user, StartTelrivikSessionRequest startRequest, Entities.Document document, bool applyDefaultPositioning, int telrivikIndex, SignatureConsentModel consent)
    {
        var (exists, fileResult) = await documentService.GetNextFileToSignAsync(document);

        // The signature sheet is appended only to PDFs that have a next file and are not forced to
        // CAdES.
        if (exists && !document.ForceCadesSignature && document.MimeType == "application/pdf")
            fileResult = signatureSheetService.AppendTo(fileResult, document);

        var file = fileResult.ToArray();

        // The check runs after the sheet is appended, so it validates the exact bytes sent to
        // Telrivik.
        exception.Assert(PdfStructureUtils.IsPdf(file), ErrorCodes.InvalidPdfFile);

        var telrivikCallbackUrl = callbackUrl();

        // The Web Flow code doubles as the tracking row's identifier in our database, so it
        // has to be the same value we send to Telrivik on session start.
        var code = Guid.NewGuid().ToString();

        // The row is built first because its Id goes into the session metadata below.
        var signerTelrivikSession = new SignerTelrivikSession(flowAction, user, code);

        var position = startRequest.SignaturePositions?.SingleOrDefault();

        var sessionData = new TelrivikSessionData
        {
            Code = code,
            Cpf = user.Identifier,
            Name = document.Name,
            RedirectOnSuccessUrl = telrivikCallbackUrl,
            RedirectOnErrorUrl = telrivikCallbackUrl,
            Documents =
            [
                new()
                {
                    Id = document.Id.ToString(),
                    FileName = document.Filename,
                    Description = document.Name,
                    Metadata = new()
                    {
                        ["signerTelrivikSessionId"] = signerTelrivikSession.Id.ToString(),
                        ["flowActionId"] = flowAction.Id.ToString(),
                        ["documentId"] = document.Id.ToString(),
                        ["dateStarted"] = DateTime.UtcNow.ToString("o"),
                        ["documentVersionTimestamp"] = BitConverter.ToString(document.SignedDocument.Timestamp)
                    },
                    File = TelrivikFile.FromBytes(file),
                    StampOptions = toStampOptions(position, file, applyDefaultPositioning, telrivikIndex, footnotePageOf(document))
                }
            ]
        };

        setConsentMetadata(sessionData.Documents[0].Metadata, consent);

        TelrivikSession telrivikSession;

        telrivikSession = await telrivikClient.StartSessionAsync(sessionData);

        // The tracking row is saved only after Telrivik accepts the session. If StartSessionAsync
        // throws, nothing is persisted.
        signerTelrivikSessionRepository.Add(signerTelrivikSession);

        await appDbContext.SaveChangesAsync();

        return (telrivikSession, signerTelrivikSession);
    }

    /// <summary>
    /// The URL Telrivik redirects to when a signing session ends. Defaults to /telrivik-callback on
    /// the current host, unless an explicit CallbackUrl is configured.
    /// </summary>
    /// <returns>The callback URL.</returns>
    private string callbackUrl()
    {
        if (!string.IsNullOrWhiteSpace(telrivikConfig.Value.CallbackUrl))
            return telrivikConfig.Value.CallbackUrl;

        var request = httpContextAccessor.HttpContext.Request;

        return new UriBuilder($"{request.Scheme}://{request.Host}/")
            .AddPathSegment("/telrivik-callback")
            .Uri.ToString();
    }

    /// <summary>
    /// Writes the accepted consent as a metadata entry so it survives the session being
    /// re-read from Telrivik. Returns false when there is nothing to write or the entry is unchanged.
    /// </summary>
    private static bool setConsentMetadata(Dictionary<string, string> metadata, SignatureConsentModel consent)
    {
        if (consent is null)
            return false;

        var existing = getConsentMetadata(metadata);

        // Only Version and TermsSha256 are compared. A change in any other consent field leaves
        // the stored entry as it was.
        if (existing is not null && existing.Version == consent.Version && existing.TermsSha256 == consent.TermsSha256)
            return false;

        metadata[ConsentMetadataKey] = JsonConvert.SerializeObject(consent);

        return true;
    }

    /// <summary>
    /// Reads back the consent accepted when the session was started. Returns null
    /// when the session carries no consent metadata.
    /// </summary>
    private static SignatureConsentModel getConsentMetadata(Dictionary<string, string> metadata)
    {
        if (!metadata.TryGetValue(ConsentMetadataKey, out var json))
            return null;

        return JsonConvert.DeserializeObject<SignatureConsentModel>(json);
    }

    /// <summary>
    /// A session holds a snapshot of the document. When the document has been regenerated since
    /// (e.g. the signature sheet), its signature positions may point at pages that no longer exist.
    /// </summary>
    private static bool fitsSessionFile(DocumentMarkPositionModel position, byte[] sessionFile)
    {
        // A missing position or page number always fits, since default or no placement is used
        // instead.
        if (position is null || position.PageNumber is null)
            return true;

        // A position on page 5 does not fit a 4-page snapshot, even if the current document has 5
        // pages.
        return position.PageNumber.Value <= PdfStructureUtils.GetPageCount(sessionFile);
    }

    /// <summary>
    /// The page on which the signature sheet footnote is stamped, or null when the document has no
    /// sheet.
    /// </summary>
    private static int? footnotePageOf(Entities.Document document)
        => SignatureSheetService.FootnotePage(document.SignatureSheetFirstPage, document.SignatureSheetPageCount);

    /// <summary>
    /// Converts the received signature position into Telrivik stamp options, resolving the page
    /// number and measuring Y from the bottom of that page.
    /// </summary>
    /// <returns>The stamp options, or null if no position was sent and no default positioning applies.</returns>
    private TelrivikStampOptions? toStampOptions(DocumentMarkPositionModel position, byte[] pdf, bool applyDefaultPositioning = false, int telrivikIndex = 0, int? footnotePage = null)
    {
        if (position is null)
            return applyDefaultPositioning ? getDefaultStampOptions(pdf, telrivikIndex, footnotePage) : null;

        var pageCount = PdfStructureUtils.GetPageCount(pdf);

        var positionPage = PdfStructureUtils.ResolvePageNumber(position.PageNumber, pageCount) ?? 1;

        // Page 1 of a multi-page document would become page 0 below, so it is refused here.
        exception.Assert(positionPage > 1 || pageCount == 1, ErrorCodes.InvalidDocumentMarkPosition);

        var pageHeight = PdfStructureUtils.GetPageSize(pdf, positionPage).Item2;

        // Telrivik's X/Y are the (left, bottom) corner of its own mark, whose dimensions
        // we don't know. We assume the stamp is smaller than its default mark (220x22)
        // and center it accordingly.
        var x = position.TopLeftX + (position.Width - 220) / 2f;
        // Worked example: with TopLeftX 50, Width 300, TopLeftY 100, Height 50 on an 842-high
        // page, x = 50 + 40 = 90 and y = 842 - 136 = 706. Negative results are clamped to 0 below.
        var y = pageHeight - (position.TopLeftY + (position.Height + 22) / 2f);

        // Multi-page documents send one less than the resolved page, so page 3 of 5 becomes 2.
        // This is why page 1 is rejected above unless the document has a single page.
        return new TelrivikStampOptions
        {
            Page = pageCount == 1 ? 1 : positionPage - 1,
            X = Convert.ToInt32(Math.Max(0, x)),
            Y = Convert.ToInt32(Math.Max(0, y))
        };
    }

    /// <summary>
    /// Counts the signatures already made through Telrivik on the document, by signers
    /// and by sign rule users.
    /// </summary>
    private static int countTelrivikSignatures(Entities.Document document)
    {
        // Both plain signers and sign rule users count, so every earlier Telrivik signature takes a
        // grid slot.
        var signerCount = document.FlowActions.OfType<Entities.Signer>().Count(s => s.SignedViaTelrivik);

        var ruleCount = document.FlowActions.OfType<SignRule>().SelectMany(r => r.SignRuleUsers).Count(u => u.SignedViaTelrivik);

        return signerCount + ruleCount;
    }

    /// <summary>
    /// Places the signatures made through Telrivik on a grid at the bottom left of the signature
    /// sheet's footnote page, or else of the last page, one slot per signature, filling each
    /// row before the next. When the grid is full, the last slot is reused.
    /// </summary>
    private TelrivikStampOptions getDefaultStampOptions(byte[] pdf, int telrivikIndex, int? footnotePage)
    {
        var pageCount = PdfStructureUtils.GetPageCount(pdf);

        // A footnote page counts only when it is above 1. Without one, the last page is used, and
        // a single-page document uses page 1.
        var stampPage = footnotePage is > 1 ? footnotePage.Value : pageCount > 1 ? pageCount : 1;

        // Used as the length of one centimetre in page units. The margin, gap and grid height
        // below are multiples of it.
        var centimeters = 28.347476094276093;

        var paperWidth = PdfStructureUtils.GetPageSize(pdf, stampPage).Item1;

        var margin = 1 * centimeters;

        // Each slot is Telrivik's default 220x22 mark plus a 0.3 cm gap, about 228.5 by 30.5.
        var markWidth = 220 + (0.3 * centimeters);
        var markHeight = 22 + (0.3 * centimeters);

        var stampLeft = margin;
        var stampBottom = margin;

        var availableWidth = Math.Max(0, paperWidth - (2 * margin));

        // Two columns only when the width inside both margins holds two default marks plus one
        // gap. On a 595-wide page, 538.3 is available against 448.5 needed, so it gets 2 columns.
        var columnCount = availableWidth >= 440 + (0.3 * centimeters) ? 2 : 1;

        // The grid height is 3.63 cm (about 102.9) divided by the slot height (about 30.5),
        // floored to 3 rows. At least one row is kept. An A4 page therefore gets 6 slots.
        var rowCount = Math.Max(1, (int)Math.Floor((3.33 * centimeters + 0.3 * centimeters) / markHeight));

        var slotCount = columnCount * rowCount;

        // Indexes past the grid are clamped to the last slot, so later stamps overlap it instead
        // of leaving the grid.
        var slotIndex = Math.Min(telrivikIndex, slotCount - 1);

        if (telrivikIndex >= slotCount)
            logger.LogWarning("TelriVik default positioning grid is full ({MaxSlots} slots); signature index {Index} will overlap the last slot.", slotCount, telrivikIndex);

        // Slots fill across before moving up. Index 3 with 2 columns is column 1, row 1.
        var column = slotIndex % columnCount;
        var row = slotIndex / columnCount;

        var stampX = stampLeft + (column * markWidth);
        var stampY = stampBottom + (row * markHeight);

        return new TelrivikStampOptions
        {
            Page = pageCount == 1 ? 1 : stampPage == pageCount ? -1 : stampPage - 1,
            X = Convert.ToInt32(stampX),
            Y = Convert.ToInt32(stampY)
        };
    }

    /// <summary>
    /// Receives a callback from the Telrivik WebFlow and, on success, completes the signature
    /// within the document's shared flow. The failure branch merely marks the TelriVik session
    /// as failed.
    /// </summary>
    /// <param name="code">The same code that was sent to Telrivik when the session was started.</param>
    /// <param name="success">A flag to indicate if the Telrivik signature finished successfully.</param>
    public async Task ReceiveCallbackAsync(string code, bool success)
    {
        // Fetching the data first guarantees that the session code exists at Telrivik
        // before anything is marked.
        var telrivikData = await telrivikClient.GetSessionDataAsync(code);

        exception.Assert(telrivikData is not null, ErrorCodes.InvalidTransactionIdentifier);

        var signerSession = await signerTelrivikSessionRepository.GetByCodeAsync(code);

        exception.Assert(signerSession is not null, ErrorCodes.InvalidTransactionIdentifier);

        // Callbacks for sessions that are no longer active are rejected, whether they report
        // success or failure.
        exception.Assert(signerSession.IsActive, ErrorCodes.TelrivikSessionNotActive);

        if (!success)
        {
            // This returns false when the session left the Active state between the check above
            // and this update.
            var failed = await signerTelrivikSessionRepository.TryMarkFailedAsync(signerSession.Id, DateTime.UtcNow);

            if (!failed)
                logger.LogWarning("TelriVik session {Code} was no longer Active by the time its failure callback was processed", code);

            return;
        }

        // Only one-document sessions are completed. Zero or several documents are treated as an
        // unknown transaction.
        exception.Assert(telrivikData.Documents is not null && telrivikData.Documents.Count == 1, ErrorCodes.InvalidTransactionIdentifier);

        exception.Assert(telrivikData.Documents.All(d => d.IsSigned()), ErrorCodes.DocumentNotSigned);

        var user = signerSession.User;

        await completeSignatureAsync(telrivikData, user);

        // The session is marked completed only after the signature completes. If completion
        // throws, the session is left as it was.
        var completed = await signerTelrivikSessionRepository.TryMarkCompletedAsync(signerSession.Id, DateTime.UtcNow);

        if (!completed)
            logger.LogWarning("TelriVik session {Code} was no longer Active by the time its success callback finished signing the document", code);
    }

    /// <summary>
    /// Completes the document signature, just like a client-side signed file would,
    /// using the data lying in the Telrivik session.
    /// </summary>
    private async Task<CompleteSignatureResponse> completeSignatureAsync(TelrivikSessionData data, Entities.User user)
    {
        if (data.Documents.Count > 1)
        {
            logger.LogCritical("Multiple documents found in TELRIVIK session data for code {Code}. This scenario is not supported.", data.Code);

            throw exception.Api(ErrorCodes.ProcessAlreadyCancelledOnTelrivik);
        }

        var telrivikDoc = data.Documents.FirstOrDefault();

        exception.Assert(telrivikDoc?.IsSigned() == true, ErrorCodes.InvalidTransactionIdentifier);

        exception.Assert(Guid.TryParse(telrivikDoc.Id, out var documentId), ErrorCodes.InvalidTransactionIdentifier);

        exception.Assert(telrivikDoc.Metadata is not null, ErrorCodes.InvalidTransactionIdentifier);

        exception.Assert(telrivikDoc.Metadata.ContainsKey("flowActionId"), ErrorCodes.InvalidTransactionIdentifier);

        exception.Assert(Guid.TryParse(telrivikDoc.Metadata["flowActionId"], out var flowActionId), ErrorCodes.InvalidTransactionIdentifier);

        exception.Assert(telrivikDoc.Metadata.ContainsKey("documentVersionTimestamp"), ErrorCodes.InvalidTransactionIdentifier);

        var callbackArgument = new SignatureCallbackArgument
        {
            DocumentId = documentId,
            FlowActionId = flowActionId,
            SignedDocumentTimestamp = telrivikDoc.Metadata["documentVersionTimestamp"],
            Consent = getConsentMetadata(telrivikDoc.Metadata)
        };

        var document = await documentRepository.SelectByIdAsync(documentId, false, false);

        exception.Assert(document is not null, ErrorCodes.DocumentNotFound);

        var flowAction = document.FlowActions.FirstOrDefault(fa => fa.Id == flowActionId);

        exception.Assert(flowAction is not null, ErrorCodes.FlowActionNotFound);

        // A flow action that is already completed returns success, so a repeated callback does not
        // sign twice.
        if (flowAction.Status == ActionStatus.Completed)
            return new CompleteSignatureResponse { Success = true };

        exception.Assert(flowAction.Status == ActionStatus.Pending, ErrorCodes.DocumentNotInPendingState);

        // The user instance from the flow action is preferred. The session's own user is the
        // fallback.
        var signingUser = flowAction.GetUsers().FirstOrDefault(u => u.Id == user.Id) ?? user;

        var completeSignature = CompleteSignatureDto.FromSignedFile(document, telrivikDoc.SignedFile.Content, callbackArgument, signingUser);

        // The signature is flagged as made through Telrivik. This is what countTelrivikSignatures later
        // counts.
        completeSignature.TrustCertificateIdentifier = true;
        completeSignature.SignedViaTelrivik = true;

        return await documentService.CompleteDocumentSignatureAsync(completeSignature);
    }

    /// <summary>
    /// Gets and returns an Telrivik session
    /// </summary>
    public async Task<TelrivikSessionModel> GetSessionAsync(string code)
    {
        var signerSession = await signerTelrivikSessionRepository.GetByCodeAsync(code);

        // This only builds the session from the code and does not call Telrivik, so running it before
        // the assertion has no side effect.
        var telrivikSession = telrivikClient.BuildSessionFromCode(code);

        exception.Assert(signerSession is not null, ErrorCodes.InvalidTransactionIdentifier);

        return new()
        {
            Code = telrivikSession.Code,
            Url = telrivikSession.Uri.ToString(),
            Status = signerSession.Status
        };
    }
}
