/*
 * An ASP.NET Core API controller for signature sessions. Signed-in callers with the right
 * permissions list, read and create sessions; creating one returns a URL that carries a session
 * token. The token-gated endpoints let the holder of that URL load options, find and authorize
 * cloud certificates, upload files and certificates, submit or perform signatures, and cancel,
 * complete or wait on the session. Most of these call getSessionAsync first, so the session's
 * subscription governs the rest of the request. State strings from the client pass through data
 * protection before they reach BusinessService, and several business exceptions come back as
 * structured failure responses rather than errors.
 */
using Melsano.Pki.BrazilTrustServices;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.DocumentKeys;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Business;
using Melsano.TelreTo.Site.ClientAppApi.SignatureSessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.RemoteSignature;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Controllers
{
    /// <summary>
    /// All routes share this prefix. Token-gated actions below combine AllowAnonymous with
    /// RequireSignatureSessionToken, so no user login is needed and the token alone identifies the
    /// session.
    /// </summary>
    [Route("api/signature-sessions")]
    [ApiController]
    public class SignatureSessionsController : BusinessController
    {
        #region Dependency injection

        private ILogger<SignatureSessionsController> _logger;
        private EntitiesRepository _entitiesRepository;
        private SubscriptionCache _subscriptionCache;
        private SignatureSessionTokenProvider _tokenProvider;
        private IOptions<GeneralConfig> _options;
        private ModelConverter _mc;
        private ScopedModelConverter _scopedModelConverter;
        private AppUploadService _uploadService;
        private IDataProtectionProvider _dataProtectionProvider;
        private BlobStorage _blobStorage;
        private IAuthorizationService _authService;
        private FileValidationService _fileValidationService;
        private FileResolver _fileResolver;
        private ITrustServicesManager _trustServicesManager;
        /// <summary>
        /// Used only in getSessionAsync, which switches the request's subscription to the session's
        /// own subscription.
        /// </summary>
        private RequestContext _requestContext;

        public SignatureSessionsController(ILogger<SignatureSessionsController> logger, EntitiesRepository entitiesRepository,
            SubscriptionCache subscriptionCache, BusinessService businessService, SignatureSessionTokenProvider tokenProvider,
            IOptions<GeneralConfig> generalConfig, ModelConverter mc, ScopedModelConverter scopedModelConverter, AppUploadService uploadService,
            IDataProtectionProvider dataProtectionProvider, BlobStorage blobStorage, IAuthorizationService authService, FileValidationService fileValidationService,
            FileResolver fileResolver, ITrustServicesManager trustServicesManager, RequestContext requestContext) : base(businessService)
        {
            _logger = logger;
            _entitiesRepository = entitiesRepository;
            _subscriptionCache = subscriptionCache;
            _tokenProvider = tokenProvider;
            _options = generalConfig;
            _mc = mc;
            _scopedModelConverter = scopedModelConverter;
            _uploadService = uploadService;
            _dataProtectionProvider = dataProtectionProvider;
            _blobStorage = blobStorage;
            _authService = authService;
            _fileValidationService = fileValidationService;
            _fileResolver = fileResolver;
            _trustServicesManager = trustServicesManager;
            _requestContext = requestContext;
        }

        #endregion

        #region Endpoints not requiring session token authentication

        [RequirePermission(Permissions.TELRETO_CREATE_SIGNATURE_SESSIONS)]
        [HttpGet]
        public async Task<PaginatedSearchResponse<SignatureSessionSummary>> List([FromQuery] SignatureSessionSearchParams searchParams)
        {
            // Filtering and paging are handled entirely by BusinessService; the attribute above is
            // the only check made here.
            return await BusinessService.ListPaginatedSignatureSessionsAsync(searchParams);
        }

        [DocumentedApi]
        [HttpGet("{id}")]
        public async Task<SignatureSessionModel> Get(Guid id)
        {
            var session = await BusinessService.GetSignatureSessionAsync(id);

            // The session is loaded first so the permission is checked against this specific
            // session, not only the caller's general rights.
            await _authService.RequirePermissionAsync(User, session, Permissions.TELRETO_CREATE_SIGNATURE_SESSIONS);

            return await _scopedModelConverter.ToModelAsync(session);
        }

        [DocumentedApi]
        [RequirePermission(Permissions.TELRETO_CREATE_SIGNATURE_SESSIONS_FOR_OTHERS)]
        [HttpPost]
        public async Task<CreateSignatureSessionResponse> Create(CreateSignatureSessionRequest request)
        {
            var session = await BusinessService.CreateSignatureSessionAsync(request);

            // The subscription is needed because it forms part of the URL path built below.
            var subscription = await _subscriptionCache.GetAsync(session.SubscriptionId);
            // The token embeds the session id. The path is built from the current UI culture's
            // two-letter language code (a "pt-BR" culture gives "pt"), the subscription and the
            // token, then resolved against the site's base URI.
            var token = _tokenProvider.Issue(session.Id);
            var urlPath = Util.GetSignatureSessionUrlPath(System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName, subscription, token);
            var sessionUrl = new Uri(_options.Value.GetSiteUri(), urlPath);

            return new()
            {
                SessionId = session.Id,
                RedirectUrl = sessionUrl.AbsoluteUri
            };
        }

        #endregion

        #region Endpoints requiring session token authentication

        [AllowAnonymous]
        [RequireSignatureSessionToken]
        [HttpGet("options")]
        public async Task<SignatureSessionOptions> GetOptions()
        {
            var session = await getSessionAsync();

            // Only signatures whose document status is Available are passed on to build the
            // options.
            var unsignedSignatures = await _entitiesRepository.GetSignatureSessionSignaturesAsync(session.Id, DocumentStatus.Available);

            return await _mc.ToOptionsAsync(session, unsignedSignatures);
        }

        [AllowAnonymous]
        [RequireSignatureSessionToken]
        [HttpPut("tsp-discovery")]
        public async Task<List<TrustServiceAuthParameters>> DiscoverCloudCertificateProviders(TspDiscoveryRequest request)
        {
            var session = await getSessionAsync();

            // CPF rule: if the session has a MatchesCpf requirement, its argument is used, and a
            // CPF in the request must be empty or equal to it. With no such requirement, the
            // request must supply a CPF. For example, a requirement of "A" with request "B"
            // throws, while "A" with an empty request uses "A".
            var cpfRequirement = session.CertificateRequirements?
                .FirstOrDefault(r => r.Type == CertificateRequirementTypes.MatchesCpf);
            string cpf;
            if (cpfRequirement != null)
            {
                if (!String.IsNullOrEmpty(request.Cpf) && request.Cpf != cpfRequirement.Argument)
                {
                    throw new ApiException(ErrorCodesV2.INVALID_CLOUD_CERT_DISCOVERY_REQUEST, "Cannot specify a CPF for cloud certificate discovery for this session", null, null);
                }

                cpf = cpfRequirement.Argument;
            }
            else
            {
                if (String.IsNullOrEmpty(request.Cpf))
                {
                    throw new ApiException(ErrorCodesV2.INVALID_CLOUD_CERT_DISCOVERY_REQUEST, "A CPF must be specified for cloud certificate discovery for this session", null, null);
                }

                cpf = request.Cpf;
            }

            // The trust service redirects back to this fixed path on the site once the user has
            // authorized.
            var callbackUri = new Uri(_options.Value.GetSiteUri(), "/tsp-callback");

            // This state travels through the trust service and returns on the callback. It carries
            // a freshly issued session token, the subscription and the language, so the session
            // context can be restored without a login.
            var state = new CloudCertAuthState()
            {
                Token = _tokenProvider.Issue(session.Id),
                SubscriptionId = session.SubscriptionId,
                Language = request.Language
            };

            return await _trustServicesManager.DiscoverByCpfAndStartAuthAsync(
                cpf,
                callbackUri.AbsoluteUri,
                TrustServiceSessionTypes.AdvancedElectronicSignature,
                state.Serialize());
        }

        [AllowAnonymous]
        [RequireSignatureSessionToken]
        [HttpGet("tsp-complete")]
        public async Task<CompleteCloudCertificateAuthResponse> CompleteCloudCertificateAuth(string code, string state)
        {
            var session = await getSessionAsync();

            try
            {
                // Validation of the certificate and its fit against the session's requirements is
                // done by the business call. Its failures arrive as the exceptions caught below.
                var (certificate, pkCertificate, trustServiceSession) = await BusinessService.CompleteCloudCertificateAuthForSignatureSessionAsync(session, code, state);

                var protector = _dataProtectionProvider.CreateTrustServiceSessionProtector();
                // The trust service session goes back to the client only in protected form.
                // PerformCloudSignatures later unprotects it with a protector created the same
                // way.
                var protectedTrustServiceSession = protector.Protect(trustServiceSession);

                return new CompleteCloudCertificateAuthResponse()
                {
                    Success = true,
                    CertificateId = certificate.Id,
                    Certificate = _mc.ToModel(pkCertificate),
                    TrustServiceSession = protectedTrustServiceSession
                };
            }
            catch (CertificateValidationException cvex)
            {
                // Success is left unset here, and unlike UploadCertificate no Failure value is
                // given. The client tells the two cases apart by which fields are filled.
                return new()
                {
                    ValidationResults = _mc.ToModel(cvex.ValidationResults),
                    Certificate = _mc.ToModel(cvex.Certificate)
                };
            }
            catch (CertificateRequirementUnfulfilledException crunex)
            {
                return new()
                {
                    UnfulfilledRequirement = crunex.Requirement,
                    Certificate = _mc.ToModel(crunex.Certificate)
                };
            }
        }
        
        [AllowAnonymous]
        [RequireSignatureSessionToken]
        [HttpPost("upload/segmented-upload-ticket")]
        public async Task<IActionResult> StartSegmentedUpload()
        {
            var ticket = await _uploadService.StartSegmentedUploadAsync();
            // The ticket is returned as JSON so the client can send it with later calls to the
            // upload endpoint.
            return Json(ticket);
        }

        [AllowAnonymous]
        [RequireSignatureSessionToken]
        [DisableFormValueModelBinding]
        [HttpPost("upload")]
        public async Task<FileReferenceModel> Upload(string? ticket)
        {
            // Form model binding is disabled for this action, so the request body is left for the
            // upload service to read from the raw request. The optional ticket is passed through
            // unchanged.
            return await _uploadService.UploadAsync(this.Request, ticket);
        }

        [AllowAnonymous]
        [RequireSignatureSessionToken]
        [HttpPut("certificate")]
        public async Task<UploadCertificateResponse> UploadCertificate(UploadCertificateRequest request)
        {
            var session = await getSessionAsync();

            try
            {
                // Each of the three expected failures below maps to its own
                // UploadCertificateFailures value, together with the certificate that was
                // submitted. Any other exception propagates.
                var (certificate, pkCertificate) = await BusinessService.SubmitCertificateForSignatureSessionAsync(session, request.Certificate);
                return new()
                {
                    Success = true,
                    CertificateId = certificate.Id,
                    Certificate = _mc.ToModel(pkCertificate),
                };
            }
            catch (CertificateValidationException cvex)
            {
                return new()
                {
                    Failure = UploadCertificateFailures.ValidationFailed,
                    ValidationResults = _mc.ToModel(cvex.ValidationResults),
                    Certificate = _mc.ToModel(cvex.Certificate)
                };
            }
            catch (CertificateRequirementUnfulfilledException crunex)
            {
                return new()
                {
                    Failure = UploadCertificateFailures.RequirementNotMet,
                    UnfulfilledRequirement = crunex.Requirement,
                    Certificate = _mc.ToModel(crunex.Certificate)
                };
            }
            catch (NoSuitableAttributeCertificateAvailableException ex)
            {
                return new()
                {
                    Failure = UploadCertificateFailures.NoAttrCertAvailable,
                    Certificate = _mc.ToModel(ex.Certificate)
                };
            }
        }

        [AllowAnonymous]
        [RequireSignatureSessionToken]
        [HttpPut("key-validation")]
        public async Task<ValidateDocumentKeyResponse> ValidateDocumentKey(ValidateDocumentKeyRequest request)
        {
            var session = await getSessionAsync();

            // The key is validated against the subscription that owns the session, not one chosen
            // by the caller.
            var subscription = await _subscriptionCache.GetAsync(session.SubscriptionId);
            var result = await BusinessService.ValidateDocumentKeyAsync(subscription, request.Key);
            return new()
            {
                Result = result
            };
        }

        /// <summary>
        /// No session token is required here; access rests on the protected state string. Only
        /// DOWNLOAD_SESSION_EXPIRED is turned into false, and other errors propagate.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("when-document-completed")]
        public async Task<bool> WaitForDocumentCompletion([Required] string state)
        {
            try
            {
                await BusinessService.GetOrWaitForSignatureAsync(unprotectSignatureState(state));
                return true;
            }
            catch (ApiException downloadSessionExpired) when (downloadSessionExpired.ErrorCode == ErrorCodesV2.DOWNLOAD_SESSION_EXPIRED)
            {
                return false;
            }
        }

        [AllowAnonymous]
        [HttpGet("preview")]
        public async Task<IActionResult> GetPreview([Required] string state, CancellationToken ct)
        {
            // The request's cancellation token is passed on, so an aborted request can stop the
            // preview read.
            var (stream, contentType) = await BusinessService.GetPreviewStreamAsync(unprotectSignatureState(state), ct);

            return File(stream, contentType);
        }

        [AllowAnonymous]
        [RequireSignatureSessionToken]
        [HttpPost("signatures")]
        public async Task SubmitSignatures(SubmitSignaturesRequest request)
        {
            var session = await getSessionAsync();

            // Select is deferred, so each state is unprotected only when the sequence is
            // enumerated inside the business call. A missing or invalid state therefore throws
            // from within RegisterSessionSignatureValuesAsync.
            var submittedSignatures = request.Signatures.Select(r => new CompleteSignatureRequestV2()
            {
                State = unprotectSignatureState(r.State),
                Signature = r.Signature
            });

            await BusinessService.RegisterSessionSignatureValuesAsync(session, submittedSignatures);
        }

        [AllowAnonymous]
        [RequireSignatureSessionToken]
        [HttpPost("perform-cloud-signatures")]
        public async Task PerformCloudSignatures(PerformCloudSignaturesRequest request)
        {
            var session = await getSessionAsync();

            // These are deferred in the same way as in SubmitSignatures, pairing each unprotected
            // state with the hash to be signed by the cloud provider.
            var submittedSignatures = request.Signatures.Select(r => new CompleteCloudSignatureRequest()
            {
                State = unprotectSignatureState(r.State),
                ToSignHash = r.ToSignHash
            });

            var protector = _dataProtectionProvider.CreateTrustServiceSessionProtector();
            // This is the value protected in CompleteCloudCertificateAuth. If it cannot be
            // unprotected, the request fails before any signature is attempted.
            var trustServiceSession = protector.UnprotectExternal(request.TrustServiceSession);

            await BusinessService.PerfomCloudSessionsSignaturesAsync(session, trustServiceSession, submittedSignatures);
        }

        [AllowAnonymous]
        [RequireSignatureSessionToken]
        [HttpPost("file-validation")]
        public async Task<ValidateFileResponse> ValidateFile(FileDescription file)
        {
            var session = await getSessionAsync();
            // The session is passed along so the file is validated under that session's settings.
            return await _fileValidationService.ValidateFileAsync(file, session);
        }

        [AllowAnonymous]
        [HttpGet("signed-file")]
        public async Task<IActionResult> GetSignedFile([Required] string state)
        {
            var document = await BusinessService.GetDocumentAsync(unprotectSignatureState(state));
            // EnsureSigned must run first, because the next lines use the null-forgiving operator
            // on LastSignatureId, SignedFileContentType and SignedFileName.
            document.EnsureSigned();
            // The signed file is stored under the document's last signature id and returned as a
            // download using the stored content type and file name.
            var stream = await _blobStorage.OpenReadAsync(BlobStorageFolders.SignedFiles, document.LastSignatureId!.Value);
            return File(stream, document.SignedFileContentType!, document.SignedFileName!);
        }

        [AllowAnonymous]
        [RequireSignatureSessionToken]
        [HttpPost("cancellation")]
        public async Task<IActionResult> Cancel()
        {
            var session = await getSessionAsync();
            await BusinessService.CancelSignatureSessionAsync(session);
            return Ok();
        }

        [AllowAnonymous]
        [RequireSignatureSessionToken]
        [HttpPost("completion")]
        public async Task<SessionCompletionStatus> Complete()
        {
            var session = await getSessionAsync();

            // Status is read afterwards from the same session object. While it is still Executing,
            // the client gets the current progress; any other status reports 100.
            await BusinessService.CompleteSignatureSessionAsync(session);

            var completed = session.Status != SignatureSessionStatus.Executing;
            return new()
            {
                Completed = completed,
                Progress = completed ? 100d : await BusinessService.GetSessionCompletionProgressAsync(session)
            };
        }

        /// <summary>
        /// This overload is for signed-in callers and applies the same permission check as Get. The
        /// parameterless overload below serves the holder of the session token.
        /// </summary>
        [DocumentedApi]
        [HttpGet("{id}/when-completed")]
        public async Task<SessionCompletionStatus> WaitForSessionCompletion(Guid id)
        {
            var session = await BusinessService.GetSignatureSessionAsync(id);
            await _authService.RequirePermissionAsync(User, session, Permissions.TELRETO_CREATE_SIGNATURE_SESSIONS);
            return await waitForSessionCompletionAsync(session);
        }

        [AllowAnonymous]
        [RequireSignatureSessionToken]
        [HttpGet("when-completed")]
        public async Task<SessionCompletionStatus> WaitForSessionCompletion()
        {
            var session = await getSessionAsync();
            return await waitForSessionCompletionAsync(session);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Shared by both WaitForSessionCompletion overloads. DOWNLOAD_SESSION_EXPIRED from the
        /// wait is reported as Completed false with the current progress, so the client can ask
        /// again. Any other error propagates.
        /// </summary>
        async Task<SessionCompletionStatus> waitForSessionCompletionAsync(SignatureSession session)
        {
            try
            {
                await BusinessService.WaitForSessionCompletionAsync(session);
                return new()
                {
                    Completed = true,
                    Progress = 100d
                };
            }
            catch (ApiException downloadSessionExpired) when (downloadSessionExpired.ErrorCode == ErrorCodesV2.DOWNLOAD_SESSION_EXPIRED)
            {
                return new()
                {
                    Completed = false,
                    Progress = await BusinessService.GetSessionCompletionProgressAsync(session)
                };
            }
        }

        async Task<SignatureSession> getSessionAsync()
        {
            // The session id comes from the validated session token on the HttpContext.
            var session = await BusinessService.GetSignatureSessionAsync(HttpContext.GetSignatureSessionId());
            // The override makes later subscription-scoped work in this request use the session's
            // subscription. Callers therefore need this before any such business call.
            _requestContext.OverrideRequestSubscription(session.SubscriptionSpecifier);
            return session;
        }

        string unprotectSignatureState(string unprotected)
        {
            // An empty or null state is rejected with DOWNLOAD_TOKEN_NOT_PROVIDED before any
            // unprotecting is tried.
            if (String.IsNullOrEmpty(unprotected))
            {
                throw new ApiException(ErrorCodesV2.DOWNLOAD_TOKEN_NOT_PROVIDED, "A signature state is required", null, null);
            }

            var protector = _dataProtectionProvider.CreateSignatureStateProtector();
            // A value that cannot be unprotected is reported with INVALID_DOWNLOAD_TOKEN, the
            // error code passed to UnprotectExternal.
            return protector.UnprotectExternal(unprotected, ErrorCodesV2.INVALID_DOWNLOAD_TOKEN);
        }

        #endregion
    }
}
