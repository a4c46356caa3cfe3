/*
 * Serves the anonymous HTTP steps of a certificate issue procedure without keeping any state on
 * the server. Each step reads the procedure state from the X-Issue-Session-State request header,
 * decrypts and deserializes it, and passes it to BusinessService. Most steps then re-encrypt the
 * state and return it in the same response header, along with the milliseconds until it expires.
 * The client must echo the latest header into each following request, starting from a Start
 * endpoint that builds the session from an order secret. The versioned Start routes differ in
 * response shape, error handling, and whether phone confirmation is mandatory.
 */
using Melsano.Abstractions;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.IssueProcedure;
using Melsano.Amplia.Api.Notifications;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Amplia.Site.Services.Documents;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Controllers;

[AllowAnonymous]
[Route("api/issue-procedure")]
public class IssueProcedureController : BusinessController
{
    private IDataProtector dataProtector;
    private readonly ModelConverter modelConverter;
    private readonly IDownloadLinkProvider downloadLinkProvider;
    private readonly BlobStorage blobStorage;
    private readonly DocumentGeneratorProvider documentGeneratorProvider;
    private readonly IQRCodeGenerator qRCodeGenerator;
    private readonly ITimeProvider timeProvider;

    public IssueProcedureController(
        BusinessService businessService,
        IDataProtectionProvider dataProtectionProvider,
        ModelConverter modelConverter,
        IDownloadLinkProvider downloadLinkProvider,
        BlobStorage blobStorage,
        DocumentGeneratorProvider documentGeneratorProvider,
        IQRCodeGenerator qRCodeGenerator,
        ITimeProvider timeProvider)
        : base(businessService) {
        // The protector's purpose is the IssueSession type's full name, so getSession can only
        // unprotect payloads produced with this same purpose string and key ring.
        this.dataProtector = dataProtectionProvider.CreateProtector(typeof(IssueSession).FullName);
        this.modelConverter = modelConverter;
        this.downloadLinkProvider = downloadLinkProvider;
        this.blobStorage = blobStorage;
        this.documentGeneratorProvider = documentGeneratorProvider;
        this.qRCodeGenerator = qRCodeGenerator;
        this.timeProvider = timeProvider;
    }

    [HttpPost]
    public async Task<StartIssueProcedureResponse> Start([FromBody] StartIssueProcedureRequest request) {
        // This route returns only the order and key size, and it does not check the confirmation
        // mode, so it accepts sessions of any mode.
        var (order, session) = await BusinessService.StartIssueProcedureAsync(request.Secret, false);
        setSession(session);
        return new StartIssueProcedureResponse {
            Order = modelConverter.ToModel(order),
            KeySize = session.KeySize
        };
    }

    [HttpPost("/api/v2/issue-procedure")]
    public async Task<StartIssueProcedureResponse2> StartV2([FromBody] StartIssueProcedureRequest request) {
        try {
            var (order, session) = await BusinessService.StartIssueProcedureAsync(request.Secret, false);
            // The check runs before setSession, so a session that cannot be confirmed by phone
            // throws and never gets a state header.
            ensureConfirmationByPhone(session);
            setSession(session);
            return new StartIssueProcedureResponse2 {
                Order = modelConverter.ToModel2(order),
                KeySize = session.KeySize,
                KeyMediaConstraints = session.KeyMediaConstraints.HasValue ?
                    modelConverter.ToModel(session.KeyMediaConstraints.Value) : null,
                ConfirmAttemptsRemaining = session.ConfirmAttemptsRemaining,
                AgreementSignatureRequired = session.AgreementSignatureRequired
            };
        }
        catch (ApiException apiEx) when (apiEx.ErrorCode == ErrorCodes.AccessTicketLinkLocked) {
            // Only a locked link becomes an IsLocked response; every other ApiException, including
            // the one from ensureConfirmationByPhone, propagates.
            return new StartIssueProcedureResponse2 {
                IsLocked = true
            };
        }
    }

        [HttpPost("/api/v3/issue-procedure")]
    public async Task<StartIssueProcedureResponse3> StartV3([FromBody] StartIssueProcedureRequest request) {
        // The helper returns StartIssueProcedureResponse4, so this compiles only if that type
        // converts to StartIssueProcedureResponse3.
        return await startV3OrV4Async(request, requireConfirmationByPhone: true);
    }
    
    [HttpPost("/api/v4/issue-procedure")]
    public async Task<StartIssueProcedureResponse4> StartV4([FromBody] StartIssueProcedureRequest request) {
        return await startV3OrV4Async(request, requireConfirmationByPhone: false);
    }
    
    private async Task<StartIssueProcedureResponse4> startV3OrV4Async(StartIssueProcedureRequest request, bool requireConfirmationByPhone) {
        try {
            var (order, session) = await BusinessService.StartIssueProcedureAsync(request.Secret, false);
            if (requireConfirmationByPhone) {
                ensureConfirmationByPhone(session);
            }
            setSession(session);
            return new StartIssueProcedureResponse4 {
                Success = true,
                Order = modelConverter.ToModel2(order),
                KeySize = session.KeySize,
                KeyMediaConstraints = session.KeyMediaConstraints.HasValue ?
                    modelConverter.ToModel(session.KeyMediaConstraints.Value) : null,
                ConfirmAttemptsRemaining = session.ConfirmAttemptsRemaining,
                AgreementSignatureRequired = session.AgreementSignatureRequired,
                IssueQRCodeData = qRCodeGenerator.GenerateIssueCertificateCodeData(order.Secret),
                ConfirmationMode = session.ConfirmationMode
            };
        }
        catch (ApiException apiEx) {
            // Four known error codes become a typed Failure with Success left at its default; for
            // example, an expired order yields Failure = OrderExpired instead of an error.
            StartIssueProcedureFailures? failure = apiEx.ErrorCode switch {
                ErrorCodes.AccessTicketLinkLocked => StartIssueProcedureFailures.AccessTicketLinkLocked,
                ErrorCodes.IssueProcedureCannotBeStartedHasExpired => StartIssueProcedureFailures.OrderExpired,
                ErrorCodes.IssueProcedureCannotBeStartedMobileNumberNotInformed => StartIssueProcedureFailures.MissingPhoneNumber,
                ErrorCodes.IssueProcedureCannotBeStartedInvalidStatus => StartIssueProcedureFailures.InvalidStatus,
                _ => null
            };
            if (failure.HasValue) {
                return new StartIssueProcedureResponse4 {
                    Failure = failure.Value
                };
            }
            else {
                // A bare throw rethrows with the original stack trace, so unmapped codes
                // propagate, including v3's InvalidResourceUsage from the phone check.
                throw;
            }
        }
    }

    [HttpPost("confirm")]
    public async Task<IActionResult> Confirm() {
        var session = getSession();
        // This route passes a null app hash and attempt number 0 and relies on setSession
        // afterwards, because changes the service makes to the session reach the client only
        // through the returned header.
        await BusinessService.StartIssueProcedureConfirmationAsync(session, null, 0);
        setSession(session);
        return Ok();
    }

    [HttpPost("/api/v2/issue-procedure/confirm")]
    public async Task<IActionResult> Confirm2([FromBody] StartConfirmIssueProcedureRequest request) {
        var session = getSession();
        await BusinessService.StartIssueProcedureConfirmationAsync(session, request.AppHashString, request.SmsAttemptNumber);
        setSession(session);
        return Ok();
    }

    [HttpPost("check-confirmation")]
    public async Task<CheckConfirmIssueProcedureResponse> Check([FromBody] CheckConfirmIssueProcedureRequest request) {
        var session = getSession();
        // The session is written back even when the code is wrong, so whatever the confirmation
        // changed is what the client sends next.
        var (success, causedLock) =
            await BusinessService.CompleteIssueProcedureConfirmationAsync(session, request.ConfirmCode);
        setSession(session);
        return new CheckConfirmIssueProcedureResponse {
            Success = success,
            CausedLock = causedLock
        };
    }

    [HttpPost("complete")]
    public async Task<CompleteIssueProcedureResponse> Complete([FromBody] CompleteIssueProcedureRequest request) {
        var session = getSession();
        // No setSession follows, so this response carries no new state header.
        var (certificate, certificateFile) = await BusinessService.CompleteIssueProcedureAsync(session, request.Csr, request.KeyMedia);
        return new CompleteIssueProcedureResponse {
            Certificate = modelConverter.ToModel(certificate, certificateFile, fillContent: true)
        };
    }

    [HttpPost("agreement-request")]
    public async Task<ToSignDocumentModel> StartAgreementSignature([FromBody] CompleteIssueProcedureRequest request) {
        var session = getSession();
        var toSignDocument = await BusinessService.GenerateToSignAgreementAsync(session, request.Csr, request.KeyMedia);
        // GetDownloadLink returns an IActionResult, which is cast to JsonResult to take its Value
        // as the URL; any other result type throws InvalidCastException. The BlobId is read only
        // after the agreement has been generated.
        toSignDocument.Url = (string)((JsonResult)downloadLinkProvider.GetDownloadLink(
            $"/api/to-sign-agreements/{session.AgreementSignatureSession.BlobId}")).Value;
        setSession(session);
        return toSignDocument;
    }
    
    [AuthorizeByAccessTicket]
    [HttpGet("/api/to-sign-agreements/{id}")]
    public async Task<IActionResult> GetToSignAgreement(Guid id, string contentType) {
        var stream = await blobStorage.OpenReadAsync<BlobStorageFolders>(
            BlobStorageFolders.AgreementsToSign, id);
        return File(stream, !string.IsNullOrEmpty(contentType) ? contentType : 
            documentGeneratorProvider.GetDefaultDocumentGenerator().CertificateAgreementContentType);
    }

    [HttpPost("signed-agreement")]
    public async Task<CompleteIssueProcedureResponse> CompleteAgreementSignature([FromBody] CompleteIssueProcedureAgreementSignatureRequest request) {
        var session = getSession();
        // Like Complete, this step returns the certificate with its content filled in and does not
        // emit a new session header.
        var (certificate, certificateFile) = await BusinessService.SubmitSignedAgreementAsync(session, request.Signature);
        return new CompleteIssueProcedureResponse {
            Certificate = modelConverter.ToModel(certificate, certificateFile, fillContent: true)
        };
    }

    [HttpPost("send-issue-sms")]
    public Task<IActionResult> SendIssueSms() {
        // This route always sends attempt 0; the v2 route lets the client supply the attempt
        // number.
        return sendIssueSmsAsync(new SendSmsRequest {
            AttemptNumber = 0
        });
    }
    
    [HttpPost("/api/v2/issue-procedure/send-issue-sms")]
    public Task<IActionResult> SendIssueSms2([FromBody] SendSmsRequest request) {
        return sendIssueSmsAsync(request);
    }
    
    private async Task<IActionResult> sendIssueSmsAsync(SendSmsRequest request) {
        var session = getSession();
        await BusinessService.SendIssueSmsAsync(session, request.AttemptNumber);
        setSession(session);
        return Ok();
    }

    private void setSession(IssueSession session) {
        // The state is serialized to JSON and then protected, so the client holds an opaque,
        // tamper-evident token.
        var sessionSerialized = dataProtector.Protect(JsonConvert.SerializeObject(session));
        // Append adds a value rather than replacing one, which is fine because each endpoint calls
        // setSession at most once per request.
        Request.HttpContext.Response.Headers.Append("X-Issue-Session-State", sessionSerialized);
        // The expiry is the number of milliseconds from the provider's current time until
        // session.ExpiresOn, sent as a decimal string.
        Request.HttpContext.Response.Headers.Append("X-Session-Expires-In",
            timeProvider.GetMillisecondsUntil(session.ExpiresOn).ToString());
    }

    private IssueSession getSession() {
        // A request without the header fails with IssueProcedureStateMissing, which also happens
        // when a client calls a later step before any Start.
        if (!Request.HttpContext.Request.Headers.TryGetValue("X-Issue-Session-State", out var sessionSerizalized)) {
            throw new ApiException(ErrorCodes.IssueProcedureStateMissing,
                "The issue session state header is missing (X-Issue-Session-State)");
        }
        // If the header is repeated, only its first value is used.
        var data = sessionSerizalized.First();
        if (string.IsNullOrEmpty(data)) {
            throw new ApiException(ErrorCodes.IssueProcedureStateMissing,
                "The issue session state header is empty");
        }

        try {
            // Unprotect throws CryptographicException for altered payloads or ones protected under
            // another purpose or key, and that exception is mapped to IssueProcedureInvalidState.
            return JsonConvert.DeserializeObject<IssueSession>(dataProtector.Unprotect(data))!;
        }
        catch (System.Security.Cryptography.CryptographicException ex) {
            throw new ApiException(ErrorCodes.IssueProcedureInvalidState, "Invalid issue session state", innerException: ex);
        }
    }

    private void ensureConfirmationByPhone(IssueSession session) {
        // A session with no confirmation mode has no confirmation step, so the phone-only Start
        // routes reject it.
        if (!session.ConfirmationMode.HasValue) {
            throw new ApiException(
                ErrorCodes.InvalidResourceUsage, 
                "This issue procedure does not have a confirmation step (please use version 4+ of this API)");
        }
        // Any mode other than Phone is rejected, and the mode's name appears in the message, for
        // example "must be confirmed by" followed by that value.
        if (session.ConfirmationMode.Value != IssueProcedureConfirmationModes.Phone) {
            throw new ApiException(
                ErrorCodes.InvalidResourceUsage,
                $"This issue procedure must be confirmed by {session.ConfirmationMode.Value} (please use version 4+ of this API)");
        }
    }
    
    // See: https://developers.google.com/identity/sms-retriever/web
    // https://security.googleblog.com/2019/04/making-sms-messages-safer-with-new.html
    [HttpGet("/ic/1/{secret}")]
    public IActionResult IssueCodeV1(string secret) {
        // The short path redirects to /issue/ with the secret appended exactly as received.
        return Redirect("/issue/" + secret);
    }
}
