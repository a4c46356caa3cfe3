/*
 * Exposes the HTTP API for managed certificates: issuing one in steps, reading and listing them,
 * authenticating to a certificate by OTP or SMS, and then signing hashes, changing PIN/PUK,
 * changing the SMS number and creating OTP clients. Multi-step flows keep no server-side state
 * here. Each step's session object is serialized to JSON, protected with ASP.NET Core data
 * protection and returned in the X-Session-State response header, and the next step must send that
 * value back so getSession can unprotect, deserialize and expiry-check it. Business work is
 * delegated to CertificateManagementService and KeyService, while per-resource authorization is
 * done here by loading the entity first and then checking a permission against it. Several older
 * routes are thin wrappers over their /api/v2 counterparts that only reshape the response.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Abstractions;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Controllers
{
    #pragma warning disable CS0618 // Type or member is obsolete

    [Route("api/managed-certificates")]
    [ApiController]
    public class ManagedCertificatesController : ControllerBase
    {
        private readonly CertificateManagementService certificateManagementService;
        private readonly KeyService keyService;
        /// <summary>
        /// Used both to seal session objects into the X-Session-State header and to open them
        /// again, so both directions must use a protector built for the same session type.
        /// </summary>
        private readonly IDataProtectionProvider dataProtectionProvider;
        private readonly ScopedModelConverter scopedModelConverter;
        private readonly IAuthorizationService authService;
        /// <summary>
        /// Holds agreement documents produced during key generation, so the v1 response can hand
        /// out a download URL instead of the raw content.
        /// </summary>
        private readonly BlobStorage blobStorage;
        private readonly IOptions<GeneralConfig> generalConfig;
        /// <summary>
        /// Builds the ticket-bearing download link for stored agreements, checked later by routes
        /// marked AuthorizeByAccessTicket.
        /// </summary>
        private readonly IAccessTicketProvider accessTicketProvider;
        /// <summary>
        /// Supplies both the current time for the session expiry check and the milliseconds-until
        /// value written to X-Session-Expires-In.
        /// </summary>
        private readonly ITimeProvider timeProvider;

        public ManagedCertificatesController(
            CertificateManagementService certificateManagementService,
            KeyService keyService,
            IDataProtectionProvider dataProtectionProvider,
            ScopedModelConverter scopedModelConverter,
            IAuthorizationService authService,
            BlobStorage blobStorage,
            IOptions<GeneralConfig> generalConfig,
            IAccessTicketProvider accessTicketProvider,
            ITimeProvider timeProvider)
        {
            this.certificateManagementService = certificateManagementService;
            this.keyService = keyService;
            this.dataProtectionProvider = dataProtectionProvider;
            this.scopedModelConverter = scopedModelConverter;
            this.authService = authService;
            this.blobStorage = blobStorage;
            this.generalConfig = generalConfig;
            this.accessTicketProvider = accessTicketProvider;
            this.timeProvider = timeProvider;
        }

        /// <summary>
        /// First issue step. The service may or may not return a session; a header is only written
        /// when it does, and the following key-generation call needs that header.
        /// </summary>
        [HttpPost]
        public async Task<StartIssueManagedCertificateResponse> PrepareIssue(StartIssueManagedCertificateRequest request)
        {
            var (response, session) = await certificateManagementService.PrepareIssueAsync(request);
            setSessionIfAny(session);
            return response;
        }

        /// <summary>
        /// v1 key generation runs the v2 flow, which also writes the refreshed session header, and
        /// then replaces the inline agreement content with a URL. The content is stored under a
        /// fresh GUID in the agreements-to-sign folder, and the link carries the content type as a
        /// query parameter. It is made absolute against the configured site URI.
        /// </summary>
        [HttpPost("key-generation")]
        public async Task<GenerateManagedCertificateKeyResponse> GenerateKey(GenerateManagedCertificateKeyRequest request)
        {
            var resp2 = await GenerateKey2(request);
            var blobId = Guid.NewGuid();
            await blobStorage.PutAsync(BlobStorageFolders.AgreementsToSign, blobId, resp2.Agreement.Content);
            var downloadPath = accessTicketProvider.GetDownloadLink($"/api/to-sign-agreements/{blobId}", new QueryString().Add("contentType", resp2.Agreement.ContentType));

            return new GenerateManagedCertificateKeyResponse()
            {
                Agreement = new()
                {
                    Url = new Uri(generalConfig.Value.GetSiteUri(), downloadPath).AbsoluteUri,
                    ContentType = resp2.Agreement.ContentType
                },
                GeneratedOtpClient = resp2.GeneratedOtpClient,
                GeneratedPuk = resp2.GeneratedPuk
            };
        }

        /// <summary>
        /// Reads the issue session from the request header, lets the service advance it during key
        /// generation, and writes the updated session back, so the completion step must send this
        /// newer header value.
        /// </summary>
        [HttpPost("/api/v2/managed-certificates/key-generation")]
        public async Task<GenerateManagedCertificateKeyResponse2> GenerateKey2(GenerateManagedCertificateKeyRequest request)
        {
            var session = getSession<ManagedCertificateIssueSession>();
            var response = await certificateManagementService.GenerateKeyAsync(session, request);
            setSession(session);
            return response;
        }

        /// <summary>
        /// v1 completion returns only the certificate model and drops the PendingSignature that v2
        /// reports.
        /// </summary>
        [HttpPost("completion")]
        public async Task<ManagedCertificateModel> CompleteIssue(OtpAuthenticationRequest request)
        {
            var response = await CompleteIssue2(request);
            return response.Certificate;
        }

        /// <summary>
        /// Needs a PIN or PUK before touching the session. Unlike the earlier issue steps it writes
        /// no new session header, so the issue session is not carried further by this endpoint.
        /// </summary>
        [HttpPost("/api/v2/managed-certificates/completion")]
        public async Task<CompleteIssueManagedCertificateResponse> CompleteIssue2(OtpAuthenticationRequest request)
        {
            validateAuthenticationRequest(request);
            var session = getSession<ManagedCertificateIssueSession>();
            var (cert, pendingSignature) = await certificateManagementService.CompleteIssueAsync(session, request);
            return new()
            {
                Certificate = await scopedModelConverter.ToModelAsync(cert),
                PendingSignature = pendingSignature
            };
        }

        /// <summary>
        /// Permission is checked against the loaded certificate itself, so the entity is fetched
        /// before authorization; the list endpoint below relies on the attribute instead.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<ManagedCertificateModel> Get(Guid id)
        {
            var cert = await certificateManagementService.GetCertificateAsync(id);
            await authService.RequirePermissionAsync(User, cert, Permissions.ManagedCertificateView);
            return await scopedModelConverter.ToModelAsync(cert);
        }

        [HttpGet]
        [RequirePermission(Permissions.ManagedCertificateView, false)]
        public async Task<PaginatedSearchResponse<ManagedCertificateSummary>> Get([FromQuery] PaginatedSearchParams searchParams)
        {
            return await certificateManagementService.ListCertificateAsync(searchParams);
        }

        [HttpGet("{id}/password-policies")]
        public async Task<PasswordPoliciesModel> GetPasswordPolicies(Guid id)
        {
            var cert = await certificateManagementService.GetCertificateAsync(id);
            await authService.RequirePermissionAsync(User, cert, Permissions.ManagedCertificateView);

            return certificateManagementService.GetPasswordPolicies(cert);
        }

        /// <summary>
        /// The leading slash makes this route absolute, so it lives under api/otp-clients rather
        /// than the controller's managed-certificates prefix; the same holds for the delete route
        /// below.
        /// </summary>
        [HttpGet("/api/otp-clients/{id}/date")]
        public async Task<DateTimeOffset> GetOtpDate(Guid id)
        {
            var otpClient = await keyService.GetOtpClientAsync(id);
            await authService.RequirePermissionAsync(User, otpClient, Permissions.OtpClientView);

            return await certificateManagementService.GetOtpDateAsync(otpClient);
        }

        [RequirePermission(Permissions.OtpClientDelete, false)]
        [HttpDelete("/api/otp-clients")]
        public async Task DeleteOtpClients(DeleteOtpClientsRequest request)
        {
            // The requested IDs are resolved through the subscription-level lookup before
            // deletion, and only the clients it returns are passed on.
            var otpClients = await keyService.GetSubscriptionOtpClientsAsync(request.OtpClientIds);
            await keyService.DeleteOtpClientsAsync(otpClients, true);
        }

        /// <summary>
        /// Order of checks: the PIN/PUK presence check runs first, then the certificate is loaded,
        /// it is ensured not to be deleted, and the sign permission is required. Only then is the
        /// OTP attempt made. A session header is written only if the service returns one.
        /// </summary>
        [HttpPost("{id}/otp-auth")]
        public async Task<ManagedCertificateAuthenticationResponse> SignInWithOtp(Guid id, OtpAuthenticationRequest request)
        {
            validateAuthenticationRequest(request);
            var cert = await certificateManagementService.GetCertificateAsync(id);
            keyService.EnsureKeyIsNotDeleted(cert);
            await authService.RequirePermissionAsync(User, cert, Permissions.ManagedCertificateSign);
            var (authResp, session) = await certificateManagementService.SignInWithOtpAsync(cert, request);
            setSessionIfAny(session);
            return authResp;
        }

        /// <summary>
        /// Starts SMS authentication for a certificate after the same not-deleted and
        /// sign-permission checks as OTP sign-in. The resulting authentication session must be sent
        /// to the code and completion endpoints.
        /// </summary>
        [HttpPost("{id}/sms-auth")]
        public async Task StartSmsAuthentication(Guid id, StartSmsAuthenticationRequest request)
        {
            var cert = await certificateManagementService.GetCertificateAsync(id);
            keyService.EnsureKeyIsNotDeleted(cert);
            await authService.RequirePermissionAsync(User, cert, Permissions.ManagedCertificateSign);
            var session = await certificateManagementService.StartSmsAuthenticationAsync(cert, request.AppHashString);
            setSession(session);
        }

        /// <summary>
        /// Submitting a code updates the authentication session, and the updated header replaces
        /// the old one for the completion call.
        /// </summary>
        [HttpPost("sms-auth/code")]
        public async Task<ConfirmSmsAuthenticationResponse> SubmitAuthenticationCode(ConfirmSmsAuthenticationRequest request)
        {
            var session = getSession<ManagedCertificateAuthenticationSession>();
            var confirmResponse = await certificateManagementService.SubmitAuthenticationCodeAsync(session, request.Code);
            setSession(session);
            return confirmResponse;
        }

        /// <summary>
        /// Turns the authentication session into whatever session the service returns; no header is
        /// written when none comes back.
        /// </summary>
        [HttpPost("sms-auth/completion")]
        public async Task<ManagedCertificateAuthenticationResponse> CompleteSmsAuthentication(CompleteSmsAuthenticationRequest request)
        {
            var session = getSession<ManagedCertificateAuthenticationSession>();
            var (response, newSession) = await certificateManagementService.CompleteSmsAuthenticationAsync(session, request);
            setSessionIfAny(newSession);
            return response;
        }

        /// <summary>
        /// Needs an operation session. Each hash is converted to its PKI form before signing. The
        /// session is not rewritten, so the same header can be reused until it expires.
        /// </summary>
        [HttpPost("hashes")]
        public async Task<UseManagedCertificateResponse> Use(UseManagedCertificateRequest request)
        {
            var session = getSession<ManagedCertificateOperationSession>();
            var signedHashes = await certificateManagementService.SignHashesAsync(session, request.Hashes.Select(h => h.ToPki()));
            return new UseManagedCertificateResponse() { SignedHashes = signedHashes };
        }

        /// <summary>
        /// At least one of the old PIN or old PUK must be present; both are passed on together and
        /// the service decides which to use. The response carries a PUK only when the service
        /// generates one.
        /// </summary>
        [HttpPost("pin-puk")]
        public async Task<ChangeManagedCertificatePinPukResponse> ChangePinPuk(ChangeManagedCertificatePinPukRequest request)
        {
            if (string.IsNullOrEmpty(request.OldPin) && string.IsNullOrEmpty(request.OldPuk))
                throw new ApiException(ErrorCodes.ValidationError, "Either OldPin or OldPuk must be filled");

            var session = getSession<ManagedCertificateOperationSession>();
            var generatedPuk = await certificateManagementService.ChangePinPukAsync(session, new PinOrPuk(request.OldPin, request.OldPuk), request.NewPin, request.NewPuk);
            return new ChangeManagedCertificatePinPukResponse() { GeneratedPuk = generatedPuk };
        }

        /// <summary>
        /// Exchanges the operation session for an SMS-number-change session. The confirmation
        /// endpoint reads it back as ManagedCertificateSmsAuthNumberChangeSession, so the static
        /// type of the returned session has to match for the protector to open it.
        /// </summary>
        [HttpPost("sms-auth-number")]
        public async Task StartSmsAuthNumberChange(StartSmsAuthNumberChangeRequest request)
        {
            var session = getSession<ManagedCertificateOperationSession>();
            var smsChangeSession = await certificateManagementService.StartSmsAuthNumberChangeAsync(session, request.NewSmsAuthNumber, request.AppHashString);
            setSession(smsChangeSession);
        }

        [HttpPost("sms-auth-number/confirmation")]
        public async Task<ConfirmSmsAuthNumberChangeResponse> ConfirmSmsAuthNumberChange(ConfirmSmsAuthNumberChangeRequest request)
        {
            var session = getSession<ManagedCertificateSmsAuthNumberChangeSession>();
            return await certificateManagementService.ConfirmSmsAuthNumberChangeAsync(session, request.Code);
        }

        [HttpPost("otp-client")]
        public async Task<GeneratedOtpClient> CreateOtpClient()
        {
            var session = getSession<ManagedCertificateOperationSession>();
            return await certificateManagementService.CreateOtpClientAsync(session);
        }

        /// <summary>
        /// Authorized by access ticket, with no per-certificate permission check here. With
        /// preview=true the file is returned without a file name, so it is served inline rather
        /// than as a named attachment download.
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet("{id}/content")]
        public async Task<IActionResult> GetCertificateFile(Guid id, [FromQuery] bool preview = false)
        {
            var cert = await certificateManagementService.GetCertificateAsync(id);

            var (fileContent, contentType, fileName) = await certificateManagementService.GetCertificateFileAsync(cert);

            return preview
                ? File(fileContent, contentType)
                : File(fileContent, contentType, fileName);
        }

        /// <summary>
        /// Lets steps whose service call may return no session skip the header instead of failing
        /// in setSession.
        /// </summary>
        private void setSessionIfAny<TSession>(TSession session) where TSession : ApiSession
        {
            if (session != null)
                setSession(session);
        }

        /// <summary>
        /// The protector is chosen by the static TSession inferred at the call site, not by the
        /// runtime type. Headers are appended, so calling this twice in one request would send two
        /// values, and getSession reads only the first.
        /// </summary>
        private void setSession<TSession>(TSession session) where TSession : ApiSession
        {
            if (session is null)
                throw new ArgumentNullException(nameof(session));

            var serializedSession = dataProtectionProvider.CreateProtector<TSession>().Protect(JsonConvert.SerializeObject(session));
            Request.HttpContext.Response.Headers.Append("X-Session-State", serializedSession);
            // Expiry is sent as milliseconds from now until ExpiresOn, so clients can time the
            // session without parsing dates.
            Request.HttpContext.Response.Headers.Append("X-Session-Expires-In", timeProvider.GetMillisecondsUntil(session.ExpiresOn).ToString());
        }

        private TSession getSession<TSession>() where TSession : ApiSession
        {
            // An absent header and an empty first value both map to SessionHeaderMissing, which
            // keeps them apart from a header that is present but cannot be opened.
            if (!Request.HttpContext.Request.Headers.TryGetValue("X-Session-State", out var sessionHeaderValue))
                throw new ApiException(ErrorCodes.SessionHeaderMissing, "The session state header is missing (X-Session-State)");

            var sessionStateHeader = sessionHeaderValue.First();
            if (string.IsNullOrEmpty(sessionStateHeader))
                throw new ApiException(ErrorCodes.SessionHeaderMissing, "The session state header is empty");

            TSession session;
            try
            {
                // Only CryptographicException from unprotecting, such as a tampered header or one
                // sealed for another session type, is turned into InvalidSessionHeader; errors
                // from JSON deserialization are not caught here.
                var sessionStateHeaderObj = dataProtectionProvider.CreateProtector<TSession>().Unprotect(sessionStateHeader);
                session = JsonConvert.DeserializeObject<TSession>(sessionStateHeaderObj);
            }
            catch (CryptographicException ex)
            {
                throw new ApiException(ErrorCodes.InvalidSessionHeader, "Invalid session state", innerException: ex);
            }

            // The comparison is strict, so a session is still accepted at exactly its ExpiresOn
            // instant.
            if (timeProvider.Now > session.ExpiresOn)
                throw new ApiException(ErrorCodes.SessionExpired, $"Session expired on {session.ExpiresOn}");

            // A session bound to a subscription sets the request's subscription on the
            // HttpContext, so later work in this request is scoped to it even without other
            // subscription input.
            if (session.SubscriptionId is not null)
            {
                HttpContext.SetRequestSubscription(new SubscriptionSpecifier(session.SubscriptionId.Value));
            }

            return session;
        }

        /// <summary>
        /// Shared by the OTP sign-in and issue-completion endpoints: the request is rejected only
        /// when both PIN and PUK are null or empty.
        /// </summary>
        private void validateAuthenticationRequest(OtpAuthenticationRequest request)
        {
            if (string.IsNullOrEmpty(request.Pin) && string.IsNullOrEmpty(request.Puk))
                throw new ApiException(ErrorCodes.ValidationError, "Either pin or puk must be filled");
        }
    }
}
