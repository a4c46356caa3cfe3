using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.Orders.Adss;
using Melsano.AmpliaRegNg.Api.Otps;
using Melsano.AmpliaRegNg.Api.VideoConference;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.Ascertia;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Controllers
{
    /// <summary>
    /// ApiController makes ASP.NET Core infer binding sources and answer invalid models with HTTP
    /// 400 automatically; the api/orders prefix applies to every action except those whose template
    /// begins with a slash, such as /api/pending-agreements/{id}, which are rooted at the site.
    /// </summary>
    [ApiController]
    [Route("api/orders")]
    public class OrdersController : BusinessController
    {
        /// <summary>
        /// Same instance that the constructor passes to BusinessController; handlers use this field
        /// for UserAgent() to get the acting User, while authority lookups go through the inherited
        /// BusinessService member.
        /// </summary>
        private readonly BusinessService business;
        private readonly OrderService orderService;
        /// <summary>
        /// Converts entities to API models (OrderSummary, CsrModel, VideoConferenceModel, document
        /// validation models); scopedModelConverter is used only by Get, where the conversion also
        /// receives the current User.
        /// </summary>
        private readonly ModelConverter mc;
        private readonly ScopedModelConverter scopedModelConverter;
        private readonly OrderRepository orderRepository;
        /// <summary>
        /// Decodes the state strings of multi-step flows; each handler calls the ValidateAndGet
        /// method that matches its step and takes the order number, order id or other session data
        /// from the result.
        /// </summary>
        private readonly ApiSessionProvider apiSessionProvider;
        /// <summary>
        /// Checked before the anonymous calls that begin from user input: public issue, public
        /// reinstall, online issuance preparation, public revocation start and both public
        /// certificate searches.
        /// </summary>
        private readonly ICaptchaService captchaService;
        /// <summary>
        /// Supplies the request's authority, registration authority, agent and user agent string;
        /// several handlers use it in place of BusinessService.GetAuthorityFromRequestAsync.
        /// </summary>
        private readonly RequestContext requestContext;
        private readonly IAuthorizationService authorizationService;
        /// <summary>
        /// Checks content types and file name extensions: inspectUploads reports results per upload
        /// without throwing, while SubmitVideoConferencePhoto calls EnsureIsAllowed before doing
        /// anything else.
        /// </summary>
        private readonly IMimeTypeService mimeTypeService;
        /// <summary>
        /// Holds base names for generated PDF downloads; each download name is built as base name,
        /// a hyphen, the order number and .pdf.
        /// </summary>
        private readonly FileNamesProvider fileNames;
        private readonly UserService userService;
        private readonly AdssService adssService;
        private readonly HolderTypeService holderTypeService;
        /// <summary>
        /// Feature switches read through Value on every call: EnableConfirmationUpdateDocuments
        /// gates ConfirmationUpdateHolderDocuments and DisableIssueKey1 gates GetIssueKeyOne.
        /// </summary>
        private readonly IOptions<OrderConfig> orderConfig;
        private readonly DocumentValidationService documentValidationService;
        private readonly DocumentValidationRepository documentValidationRepository;
        private readonly CertificationAuthorityRepository certificationAuthorityRepository;
        /// <summary>
        /// Serves both whole and segmented uploads for the issuer and public holder endpoints; a
        /// segmented upload begins with a ticket from StartSegmentedUploadAsync, which the upload
        /// actions accept as their ticket parameter.
        /// </summary>
        private readonly IUploadService uploadService;

        /// <summary>
        /// All collaborators arrive through dependency injection; businessService goes to
        /// BusinessController and is also kept in the business field.
        /// </summary>
        public OrdersController(BusinessService businessService, OrderService orderService, ModelConverter mc, ScopedModelConverter scopedModelConverter,
            OrderRepository orderRepository, ApiSessionProvider apiSessionProvider, ICaptchaService captchaService, RequestContext requestContext,
            IAuthorizationService authorizationService, IMimeTypeService mimeTypeService, FileNamesProvider fileNames, UserService userService,
            AdssService adssService, HolderTypeService holderTypeService, IOptions<OrderConfig> orderConfig,
            DocumentValidationService documentValidationService, DocumentValidationRepository documentValidationRepository,
            CertificationAuthorityRepository certificationAuthorityRepository, IUploadService uploadService) : base(businessService)
        {
            this.business = businessService;
            this.orderService = orderService;
            this.mc = mc;
            this.scopedModelConverter = scopedModelConverter;
            this.orderRepository = orderRepository;
            this.apiSessionProvider = apiSessionProvider;
            this.captchaService = captchaService;
            this.requestContext = requestContext;
            this.authorizationService = authorizationService;
            this.mimeTypeService = mimeTypeService;
            this.fileNames = fileNames;
            this.userService = userService;
            this.adssService = adssService;
            this.holderTypeService = holderTypeService;
            this.orderConfig = orderConfig;
            this.documentValidationService = documentValidationService;
            this.documentValidationRepository = documentValidationRepository;
            this.certificationAuthorityRepository = certificationAuthorityRepository;
            this.uploadService = uploadService;
        }

        /// <summary>
        /// Requires the permission to query one's own orders; the repository applies the paging and
        /// filters in searchParams inside the authority resolved from the request.
        /// </summary>
        [HttpGet("self")]
        [RequirePermission(Api.Permissions.PE_Consultar_Pedidos_Proprios, false)]
        public async Task<PaginatedSearchResponse<OrderSummary>> ListSelf([FromQuery] OrderListParameters searchParams)
        {
            // The own-order list is always bound to the request's authority; no confirmation claim
            // is consulted here.
            Authority ca = await BusinessService.GetAuthorityFromRequestAsync();

            Authority? authority = ca;

            return await this.orderRepository.ListSelfAsync(searchParams, authority);
        }

        /// <summary>
        /// Exports the same filtered own-order list as ListSelf, but the service returns a string,
        /// as the csv-location route indicates, instead of file content.
        /// </summary>
        [HttpGet("self/csv-location")]
        [RequirePermission(Api.Permissions.PE_Consultar_Pedidos_Proprios, false)]
        public async Task<string> ExportListSelf([FromQuery] OrderListParameters searchParams)
        {
            Authority ca = await BusinessService.GetAuthorityFromRequestAsync();

            Authority? authority = ca;

            return await this.orderService.ExportListSelfAsync(searchParams, authority);
        }

        /// <summary>
        /// Main order search, marked DocumentedApi; orderBy is bound from the query apart from
        /// searchParams and passed through to the repository unchanged.
        /// </summary>
        [DocumentedApi]
        [HttpGet]
        [RequirePermission(Api.Permissions.PE_Consultar_Pedidos, false)]
        public async Task<PaginatedSearchResponse<OrderSummary>> List([FromQuery] OrderListParameters searchParams, [FromQuery] string orderBy)
        {
            Authority ca = await BusinessService.GetAuthorityFromRequestAsync();

            Authority? authority = ca;

            // Only when the client sets StartConfirmation and the token carries a confirmation
            // certification authority id does the search move to that authority; otherwise the
            // request authority stays. Example: a caller whose request resolves to authority A and
            // whose claim holds id 7 gets orders searched under the authority loaded for id 7.
            if (searchParams.StartConfirmation)
            {
                var certificationAuthorityIdConfirmationClaim = User.GetCertificationAuthorityConfirmationClaim();

                if (certificationAuthorityIdConfirmationClaim.HasValue)
                {
                    var confirmationCertificationAuthority = await certificationAuthorityRepository.SelectByIdAsync(certificationAuthorityIdConfirmationClaim.Value);

                    authority = confirmationCertificationAuthority;
                }
            }

            return await this.orderRepository.ListAsync(searchParams, authority, orderBy);
        }

        /// <summary>
        /// Unlike List, ignores StartConfirmation and the confirmation claim, so the export always
        /// runs within the request authority.
        /// </summary>
        [HttpGet("csv-location")]
        [RequirePermission(Api.Permissions.PE_Consultar_Pedidos, false)]
        public async Task<string> ExportList([FromQuery] OrderListParameters searchParams)
        {
            Authority ca = await BusinessService.GetAuthorityFromRequestAsync();

            Authority? authority = ca;

            return await this.orderService.ExportListAsync(searchParams, authority);
        }

        [HttpGet("alerts")]
        [RequirePermission(Api.Permissions.PE_Consultar_TodosAlertas, false)]
        public async Task<PaginatedSearchResponse<OrderSummary>> ListAlerts([FromQuery] PaginatedSearchParams searchParams)
        {
            // Passes null instead of an authority when the request has no subscription or a root
            // subscription; any other subscription has its alerts restricted to the authority from
            // requestContext.
            Authority? authority = !RequestSubscription.HasValue || RequestSubscription.Value.IsRoot
                ? null
                : await this.requestContext.GetAuthorityFromRequestAsync();

            return await this.orderRepository.ListAlertAsync(searchParams, authority);
        }

        /// <summary>
        /// Uses the same authority selection as List, then lets the service build the confirmation
        /// list by the type carried in OrderConfirmationListParams.
        /// </summary>
        [HttpGet("confirmation")]
        [RequirePermission(Api.Permissions.PE_Consultar_Pedidos, false)]
        public async Task<PaginatedSearchResponse<OrderSummary>> ListConfirmation([FromQuery] OrderConfirmationListParams searchParams)
        {
            Authority ca = await BusinessService.GetAuthorityFromRequestAsync();

            Authority? authority = ca;

            if (searchParams.StartConfirmation)
            {
                var certificationAuthorityIdConfirmationClaim = User.GetCertificationAuthorityConfirmationClaim();

                if (certificationAuthorityIdConfirmationClaim.HasValue)
                {
                    var confirmationCertificationAuthority = await certificationAuthorityRepository.SelectByIdAsync(certificationAuthorityIdConfirmationClaim.Value);

                    authority = confirmationCertificationAuthority;
                }
            }

            return await this.orderService.ConfirmationListByTypeAsync(searchParams, authority);
        }

        [HttpGet("video-identification-validation")]
        [RequirePermission(Api.Permissions.PE_Consultar_Pedidos, false)]
        public async Task<PaginatedSearchResponse<OrderSummary>> ListWaitingVideoIdentificationValidation([FromQuery] PaginatedSearchParams searchParams)
        {
            // Authority comes from requestContext with no confirmation-claim override.
            Authority authority = await requestContext.GetAuthorityFromRequestAsync();

            return await orderService.ListWaitingVideoIdentificationValidationAsync(searchParams, authority);
        }

        /// <summary>
        /// Loaded by identifier rather than number; the query permission is then checked against
        /// that order, and the result leaves both type arguments as object for the scoped converter
        /// to fill.
        /// </summary>
        [HttpGet("{identifier}")]
        public async Task<OrderModel<object, object>> Get(string identifier)
        {
            Order order = await orderRepository.RequiredSelectByIdentifierAsync(identifier);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Consultar_Pedidos);

            return await scopedModelConverter.ToModelAsync<object, object>(order, User);
        }

        [HttpGet("{number}/summary")]
        public async Task<OrderSummary> GetSummary(string number)
        {
            // Simple lookup with true as its second argument, while the holder document, photo and
            // download endpoints pass false.
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, true);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Consultar_Pedidos);

            // Conversion to the summary is synchronous and uses mc, not the scoped converter.
            return mc.ToSummary(order);
        }

        [HttpGet("{number}/pre-approved")]
        public async Task<PreApprovedOrderResponse> GetPreApprovedOrder(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Requires the renewal permission on the order rather than the query permission.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Renovacao);

            return orderService.GetPreApprovedOrder(order);
        }

        [HttpPut("{number}/validation")]
        public async Task<StartValidationResponse> StartValidation(string number, StartValidationRequest request)
        {
            // Loads by number and applies the validation permission in one call; the request's
            // user agent string goes to the service with the start.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            return await orderService.StartValidationAsync(order, requestContext.GetUserAgent(), request);
        }

        [HttpGet("{number}/validation/checkup")]
        public async Task<ValidationCheckupResponse> GetValidationCheckup(string number)
        {
            RegistrationAuthority ra = await requestContext.GetRegistrationAuthorityFromRequestAsync();

            // The permission is checked against a subscription built from the request's
            // registration authority id, not against an order; the service then receives the raw
            // number with that authority.
            await authorizationService.RequirePermissionAsync(User, new Melsano.Spa.Engine.SubscriptionSpecifier(ra.Id), Api.Permissions.PE_Validacao);

            return await orderService.GetValidationCheckupAsync(number, ra);
        }

        [HttpPut("{number}/validation/cross-registration-authority")]
        public async Task<StartValidationResponse> StartValidationAcrossRegistrationAuthorities(string number, StartValidationRequest request)
        {
            RegistrationAuthority ra = await requestContext.GetRegistrationAuthorityFromRequestAsync();

            await authorizationService.RequirePermissionAsync(User, new Melsano.Spa.Engine.SubscriptionSpecifier(ra.Id), Api.Permissions.PE_Validacao);

            // Same authorization as GetValidationCheckup; only the registration authority id,
            // number, user agent string and request reach the service.
            return await orderService.StartValidationAcrossRegistrationAuthoritiesAsync(number, ra.Id, requestContext.GetUserAgent(), request);
        }

        [HttpGet("{number}/holder/documents")]
        public async Task<List<HolderFileModel>> GetHolderDocuments(string number)
        {
            // Simple lookup with false, then the query permission on that order before the
            // documents are listed.
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Consultar_Pedidos);

            return await this.orderService.GetHolderDocumentsByOrderAsync(order);
        }

        [HttpPost("{number}/holder/documents")]
        public async Task UpdateHolderDocuments(string number, UpdateHolderDocumentsRequest request)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Loads the full order first and validates separately, unlike the handlers that use
            // GetAndValidateCanUpdateOrderAsync.
            await orderService.ValidateCanUpdateOrderAsync(order, User, Api.Permissions.PE_Validacao);

            // Both boolean arguments are false on this agent path; IssuerUpdateHolderDocuments
            // sets the first and ConfirmationUpdateHolderDocuments sets the second.
            await orderService.UpdateHolderDocumentsAsync(order, request, User, false, false);
        }

        [HttpPost("confirmation/{number}/holder/documents")]
        public async Task ConfirmationUpdateHolderDocuments(string number, UpdateHolderDocumentsRequest request)
        {
            // Throws DocumentValidation_Disabled before any lookup when the switch is off, so a
            // disabled feature never loads the order.
            if (!this.orderConfig.Value.EnableConfirmationUpdateDocuments)
            {
                throw new ApiException(Api.ErrorCodes.DocumentValidation_Disabled, "Confirmation update documents disabled");
            }

            // Needs the confirmation permission rather than the validation permission used by
            // UpdateHolderDocuments.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Confirmacao);

            await orderService.UpdateHolderDocumentsAsync(order, request, User, false, true);
        }

        [HttpPost("{number}/expert-review-validation")]
        public async Task RequireExpertReviewValidation(string number, RequireExpertReviewValidationRequest request)
        {
            // Confirmation permission is required; the request body reaches the service unchanged.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Confirmacao);

            await orderService.RequireExpertReviewValidationAsync(order, request);
        }

        [HasIssuerSession]
        [HttpPost("issuer/video-identification/holder-documents")]
        public async Task IssuerUpdateHolderDocuments(UpdateHolderDocumentsRequest request)
        {
            // Issuer-session handlers take the order from the order id claim in the token, not
            // from the route; a token without that claim is rejected with AuthenticationFailed.
            var orderId = User.GetOrderId() ?? throw new ApiException(ErrorCodes.AuthenticationFailed, "Issuer token is not valid");

            Order order = await orderRepository.RequiredSelectByIdAsync(orderId);

            // Called with true here and in CompleteVideoIdentification, but with false in
            // IssuerAcceptVideoIdentificationTerms.
            orderService.ValidateVideoIdentificationIssuerSession(order, true);

            await orderService.UpdateHolderDocumentsAsync(order, request, User, true, false);
        }

        [HttpPost("{number}/holder-files")]
        public async Task<AddHolderFilesResponse> AddHolderFiles(string number, AddHolderFilesRequest request)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);
            // The holder type is resolved for the certification authority of the request, not of
            // the order, and before the permission check.
            HolderType holderType = await holderTypeService.GetAsync(request.HolderType, (await BusinessService.GetCertificationAuthorityFromRequestAsync()).Id);

            // PE_Realizar_Pagamentos is the permission shared with additional documents, archiving
            // and notification resend.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Realizar_Pagamentos);

            return await orderService.AddHolderFilesAsync(order, request, holderType);
        }

        [HttpPost("{number}/additional-document")]
        public async Task AddAdditionalDocument(string number, AddAdditionalDocumentRequest request)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Same payment permission as AddHolderFiles; no holder type is resolved here.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Realizar_Pagamentos);

            await orderService.AddAdditionalDocumentAsync(order, request);
        }

        [HttpPost("{number}/holder/photo")]
        public async Task<SubmitPhotoResponse> UpdateHolderPhoto(string number, UploadHolderFileRequest request)
        {
            // Validation permission plus order lookup in one call before the photo is stored.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            // false marks this agent path; the public pre-validation photo goes through
            // UpdateHolderPhotoFromPreValidationAsync instead.
            return await orderService.UpdateHolderPhotoAsync(order, request, requestContext.GetUserAgent(), false);
        }

        [HttpGet("{number}/holder/photo")]
        public async Task<HolderFileModel> GetHolderPhoto(string number)
        {
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Consultar_Pedidos);

            // The permission is checked on the loaded order, but the service is called with the
            // route number rather than the order.
            return await orderService.GetHolderPhotoByOrderNumberAsync(number);
        }

        [HttpGet("my-in-confirmation")]
        [RequirePermission(Api.Permissions.PE_Confirmacao, false)]
        public async Task<PaginatedSearchResponse<OrderSummary>> GetInConfirmationByAgent([FromQuery] PaginatedSearchParams searchParams)
        {
            // Runs before Agent is read, so the agent id used for the filter belongs to a normal
            // subscription.
            requestContext.EnsureNormalSubscriptionSpecified();

            // Filtered by the acting agent's id, not by authority.
            return await orderRepository.SelectInConfirmationByAgentAsync(requestContext.Agent.Id, searchParams);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/video-identification/file")]
        public async Task<IActionResult> GetVideoIdentificationFile(string number, [FromQuery] bool preview = true)
        {
            // Access-ticket download: no permission call in the body; the order comes from the
            // simple lookup with false.
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            var (stream, ext, fileName) = await orderService.GetVideoIdentificationFileAsync(order);

            // preview chooses between File overloads; only the download call receives the
            // extension, and the trailing true is shared by the video and video conference
            // downloads.
            return preview ?
                File(stream, fileName, true) : File(stream, fileName, ext, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/video-identification/report")]
        public async Task<IActionResult> GetVideoIdentificationReport(string number, [FromQuery] bool preview = true)
        {
            // Same access-ticket pattern as the video identification file, for the report instead.
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            var (stream, ext, fileName) = await orderService.GetVideoIdentificationReportAsync(order);

            return preview ?
                File(stream, fileName, true) : File(stream, fileName, ext, true);
        }

        [HttpPost("{number}/video-identification/decline")]
        public async Task DeclineVideoIdentification(string number, DeclineVideoIdentificationRequest request)
        {
            // Validation permission and lookup together; the decline request is forwarded to the
            // service.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            await orderService.DeclineVideoIdentificationAsync(order, request);
        }

        [HttpGet("pending-confirmation-count")]
        [RequirePermission(Api.Permissions.PE_Confirmacao, false)]
        public async Task<PendingOrderConfirmationResponse> GetPendingOrderConfirmationCount()
        {
            User user = business.UserAgent();

            Authority authority = await BusinessService.GetAuthorityFromRequestAsync();

            // Unlike List, the confirmation claim replaces the authority whenever present, without
            // any StartConfirmation flag.
            var certificationAuthorityIdConfirmationClaim = User.GetCertificationAuthorityConfirmationClaim();

            if (certificationAuthorityIdConfirmationClaim.HasValue)
            {
                var confirmationCertificationAuthority = await certificationAuthorityRepository.SelectByIdAsync(certificationAuthorityIdConfirmationClaim.Value);

                authority = confirmationCertificationAuthority;
            }

            // Counts orders waiting confirmation for the acting user's id within the chosen
            // authority.
            return new PendingOrderConfirmationResponse
            {
                Count = await orderRepository.SelectWaitingConfirmationCountAsync(user.Id, authority)
            };
        }

        [HttpGet("pending-video-identification-count")]
        [RequirePermission(Api.Permissions.PE_Consultar_Pedidos, false)]
        public async Task<PendingVideoIdentificationCountResponse> GetPendingVideoIdentificationCount()
        {
            User user = business.UserAgent();

            // Authority from requestContext with no claim override; gated by the query permission,
            // while StartValidationFromQueue needs the confirmation permission.
            Authority authority = await requestContext.GetAuthorityFromRequestAsync();

            return new PendingVideoIdentificationCountResponse
            {
                Count = await orderRepository.SelectPendingVideoIdentificationCountAsync(user.Id, authority)
            };
        }

        [HttpPut("{number}/commentary")]
        public async Task SetCommentary(string number, OrderCommentaryRequest request)
        {
            // Sets the commentary after validation permission; the user agent string is recorded
            // with it.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            await orderService.SetCommentaryAsync(order, request, requestContext.GetUserAgent());
        }

        [HttpPost("{number}/agreement/acceptance")]
        public async Task AcceptAgreement(string number)
        {
            // Records the agent's acceptance of the agreement together with the request's user
            // agent string.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            await orderService.AcceptAgreementAsync(order, requestContext.GetUserAgent());
        }

        [HttpPost("agreement")]
        public async Task<CompleteCertificateIssuingResponse> CompleteCertificateIssuingByAgent(CompleteCertificateIssuingRequest request)
        {
            // Last step of the agent issuing chain: the route carries no number, so the order
            // number comes from the issuing session decoded from request.State.
            var session = this.apiSessionProvider.ValidateAndGetIssuingSession(request.State);

            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(session.OrderNumber, User, Api.Permissions.PE_Validacao);

            // true marks the agent path; the anonymous CompleteCertificateIssuing passes false to
            // the same service method.
            return await this.orderService.CompleteCertificateIssuingAsync(order, request, session, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/agreement")]
        public async Task<IActionResult> GetAgreementFile(string number, [FromQuery] bool preview = true)
        {
            // Access-ticket download of the agreement; the preview call omits the extension.
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            var (stream, ext, fileName) = await orderService.GetAgreementFileAsync(order);

            return preview ?
                File(stream, fileName) : File(stream, fileName, ext);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/validation/agreement")]
        public async Task<IActionResult> GetSignedValidationAgreementFile(string number, [FromQuery] bool preview = true)
        {
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            // Same shape as GetAgreementFile, serving the signed validation agreement.
            var (stream, ext, fileName) = await orderService.GetSignedValidationAgreementFileAsync(order);

            return preview ?
                File(stream, fileName) : File(stream, fileName, ext);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/certificate")]
        public async Task<IActionResult> GetCertificateFile(string number)
        {
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            // The service returns bytes, name and content type in that order.
            var (fileBytes, fileName, contentType) = await orderService.GetCertificateFileAsync(order);

            // Arguments go to File as content, content type, download name, so the certificate is
            // always sent as an attachment; there is no preview switch.
            return File(fileBytes, contentType, fileName);
        }

        [HttpPost("{number}/agreement/preview")]
        public async Task<AgreementPreviewResponse> GenerateAgreementPreview(string number)
        {
            // Only this agreement step passes HttpContext to the service.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            return await orderService.GenerateAgreementPreviewAsync(order, HttpContext);
        }

        [HttpPost("{number}/agreement/pre-prepare")]
        public async Task<AgentPrePrepareCertificateIssuingResponse> PrePrepareCertificateIssuingByAgent(string number)
        {
            // First step of the agent issuing chain and the only one addressed by route number;
            // later steps take the number from their decoded sessions.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            return await this.orderService.PrePrepareCertificateIssuingByAgentAsync(order);
        }

        [HttpPost("agreement/prepare")]
        public async Task<AgentPrepareCertificateIssuingResponse> PrepareCertificateIssuingByAgent(AgentPrepareCertificateIssuingRequest request)
        {
            // The session is decoded first because it supplies the order number that the lookup
            // and permission check need.
            AgentPrepareCertificateIssuingSession session = this.apiSessionProvider.ValidateAndGetAgentPrepareCertificateIssuingSession(request.State);

            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(session.OrderNumber, User, Api.Permissions.PE_Validacao);

            return await this.orderService.PrepareCertificateIssuingByAgentAsync(order, request);
        }

        [HttpPost("agreement/signature")]
        public async Task<StartCertificateIssuingResponse> StartCertificateIssuingByAgent(AgentStartCertificateIssuingRequest request)
        {
            // Same pattern with the start session type; the order is reloaded and rechecked at
            // every step.
            AgentStartCertificateIssuingSession session = this.apiSessionProvider.ValidateAndGetAgentStartCertificateIssuingSession(request.State);

            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(session.OrderNumber, User, Api.Permissions.PE_Validacao);

            return await this.orderService.StartCertificateIssuingByAgentAsync(order, request);
        }

        [HttpPost("{number}/notifications/agent-certificate-issuance")]
        public async Task SendAgentCertificateIssueInstructions(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Requires the notification permission on the order.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.RE_Notificacao_Pedidos);

            await this.orderService.SendAgentCertificateIssueInstructionsAsync(order);
        }

        [HttpPost("{number}/notifications/certificate-issuance")]
        public async Task<SendCertificateIssueInstructionsResponse> SendCertificateIssueInstructions(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.RE_Notificacao_Pedidos);

            // The acting agent from requestContext is passed along, and the service returns a
            // response, unlike the agent instructions variant.
            var agent = requestContext.Agent;

            return await this.orderService.SendCertificateIssueInstructionsAsync(order, agent);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("/api/pending-agreements/{id}")]
        public async Task<IActionResult> GetPreviewAgreementFile(Guid id, [FromQuery] bool preview = true)
        {
            // Addressed by a pending-agreement id, not an order, so no order is loaded; the
            // service returns stream, name and content type, in a different order from the order
            // downloads.
            var (stream, fileName, contentType) = await this.orderService.GetPreviewAgreementFileAsync(id);

            return preview ?
                File(stream, contentType) : File(stream, preview ? contentType : "application/octet-stream", fileName);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("/api/pending-revocation-document/{id}")]
        public async Task<IActionResult> GetPendingAgentRevokeDocumentFile(Guid id, [FromQuery] bool preview = true)
        {
            // Pending revocation document by id; preview sends only the content type, otherwise
            // the name becomes the download name.
            var (stream, fileName, contentType) = await this.orderService.GetPendingAgentRevokeDocumentFileAsync(id);

            return preview ?
                File(stream, contentType) : File(stream, contentType, fileName);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/revocation-document")]
        public async Task<IActionResult> GetSignedAgentRevokeDocumentFile(string number, [FromQuery] bool preview = true)
        {
            // Signed revocation document of an order, using the order download pattern with
            // stream, extension and name.
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            var (stream, ext, fileName) = await orderService.GetSignedAgentRevokeDocumentFileAsync(order);

            return preview ?
                File(stream, fileName) : File(stream, fileName, ext);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/agreement/signature")]
        public async Task<IActionResult> GetAgreementSignature(string number, [FromQuery] bool preview = true)
        {
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            // Agreement signature download; same preview and download split as the other order
            // files.
            var (stream, ext, fileName) = await orderService.GetAgreementSignatureAsync(order);

            return preview ?
                File(stream, fileName) : File(stream, fileName, ext);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("/api/pending-dossiers/{id}")]
        public async Task<IActionResult> GetPreviewDossierFile(Guid id, [FromQuery] bool preview = true)
        {
            // Pending dossier by id, with no order lookup.
            var (stream, fileName, contentType) = await this.orderService.GetPreviewDossierFileAsync(id);

            return preview ?
                File(stream, contentType) : File(stream, contentType, fileName);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/dossier")]
        public async Task<IActionResult> GetDossierFile(string number, [FromQuery] bool preview = true)
        {
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            // Dossier of the order loaded by simple lookup.
            var (stream, ext, fileName) = await orderService.GetDossierFileAsync(order);

            return preview ?
                File(stream, fileName) : File(stream, fileName, ext);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/additional-dossier")]
        public async Task<IActionResult> GetAdditionalDossierFile(string number, [FromQuery] bool preview = true)
        {
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            // Additional dossier; same pattern as GetDossierFile.
            var (stream, ext, fileName) = await orderService.GetAdditionalDossierFileAsync(order);

            return preview ?
                File(stream, fileName) : File(stream, fileName, ext);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/video-conference")]
        public async Task<IActionResult> GetVideoConferenceFile(string number, [FromQuery] bool preview = true)
        {
            // Loads the full order, not the simple one, before fetching the video conference
            // recording.
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            var (stream, ext, fileName) = await orderService.GetVideoConferenceFileAsync(order);

            // Passes the trailing true like the video identification downloads.
            return preview ?
                File(stream, fileName, true) : File(stream, fileName, ext, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/video-conference/subtitles")]
        public async Task<IActionResult> GetVideoConferenceSubtitlesFile(string number, [FromQuery] bool preview = true)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Subtitles for the recording; no trailing flag, unlike the video itself.
            var (stream, ext, fileName) = await orderService.GetVideoConferenceSubtitlesFileAsync(order);

            return preview ?
                File(stream, fileName) : File(stream, fileName, ext);
        }

        [HttpPost("{number}/validation/signatures-request")]
        public async Task<StartValidationSignaturesResponse> StartValidationSignatures(string number, StartValidationSignaturesRequest request)
        {
            // Starts the validation signature round; CompleteValidationSignatures later decodes
            // its state as a validation signatures session.
            Order order = await this.orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            return await this.orderService.StartValidationSignaturesAsync(order, request, requestContext.GetUserAgent());
        }

        [HttpPost("{number}/validation/signatures")]
        public async Task<CompleteValidationSignaturesResponse> CompleteValidationSignatures(string number, CompleteValidationSignaturesRequest request)
        {
            // The session is decoded from the body, but the order still comes from the route
            // number; both go to the service together.
            ValidationSignaturesSession session = this.apiSessionProvider.ValidateAndGetValidationSignatureSession(request.State);

            Order order = await this.orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            return await this.orderService.CompleteValidationSignaturesAsync(order, session, request);
        }

        [HttpPost("{number}/confirmation/signatures-request")]
        public async Task<StartConfirmationSignaturesResponse> StartConfirmationSignatures(string number, StartConfirmationSignaturesRequest request)
        {
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Confirmacao);

            // The fraud prevention claim from the caller's token reaches the service at both the
            // start and the completion of confirmation signatures.
            return await orderService.StartConfirmationSignaturesAsync(order, request, User.GetFraudPreventionClaim());
        }

        [HttpPost("{number}/confirmation/signatures")]
        public async Task CompleteConfirmationSignatures(string number, CompleteConfirmationSignaturesRequest request)
        {
            // Confirmation signatures session from the state; the order is again loaded from the
            // route and checked for the confirmation permission.
            ConfirmationSignaturesSession session = apiSessionProvider.ValidateAndGetConfirmationSignatureSession(request.State);

            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Confirmacao);

            await orderService.CompleteConfirmationSignaturesAsync(order, session, request, User.GetFraudPreventionClaim());
        }

        [AuthorizeByAccessTicket]
        [HttpGet("/api/pending-revocations/{id}")]
        public async Task<IActionResult> GetPreviewRevocationRequestLetter(Guid id, [FromQuery] bool preview = true)
        {
            // Revocation request letter by pending id; same preview and download split as the
            // other pending files.
            var (stream, fileName, contentType) = await this.orderService.GetPreviewRevocationRequestLetterFileAsync(id);

            return preview ?
                File(stream, contentType) : File(stream, contentType, fileName);
        }

        [HttpPost("{number}/confirmation")]
        public async Task<StartOrderConfirmationResponse> StartConfirmation(string number)
        {
            // The acting user is taken before the lookup and handed to the service with the order.
            User user = business.UserAgent();

            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Confirmation permission is checked on the order named in the route;
            // StartConfirmationFromQueue has no route order.
            await this.authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Confirmacao);

            return await this.orderService.StartConfirmationAsync(order, user);
        }

        [HttpPost("{number}/video-identification-validation")]
        public async Task<StartVideoIdentificationValidationResponse> StartVideoIdentificationValidation(string number)
        {
            User user = business.UserAgent();

            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Validation permission on the route order before the acting user starts video
            // identification validation.
            await this.authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            return await this.orderService.StartVideoIdentificationValidationAsync(order, user);
        }

        [HttpPost("{number}/video-identification/notification")]
        public async Task ResendVideoIdentificationNotification(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Uses the payment permission, not the validation permission, for resending the
            // notification.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Realizar_Pagamentos);

            await this.orderService.ResendVideoIdentificationNotificationAsync(order);
        }

        [HttpPost("confirmation-queue")]
        [RequirePermission(Api.Permissions.PE_Confirmacao, false)]
        public async Task<StartOrderConfirmationFromQueueResponse> StartConfirmationFromQueue()
        {
            User user = business.UserAgent();

            Authority authority = await this.BusinessService.GetAuthorityFromRequestAsync();

            // As in GetPendingOrderConfirmationCount, the claim's authority replaces the request
            // authority whenever the claim is present.
            var certificationAuthorityIdConfirmationClaim = User.GetCertificationAuthorityConfirmationClaim();

            if (certificationAuthorityIdConfirmationClaim.HasValue)
            {
                var confirmationCertificationAuthority = await certificationAuthorityRepository.SelectByIdAsync(certificationAuthorityIdConfirmationClaim.Value);

                authority = confirmationCertificationAuthority;
            }

            // No order in the route; the service works from the queue for the user within the
            // chosen authority.
            return await this.orderService.StartConfirmationFromQueueAsync(user, authority);
        }

        [HttpPost("video-identification-queue")]
        [RequirePermission(Api.Permissions.PE_Confirmacao, false)]
        public async Task<StartVideoIdentificationValidationFromQueueResponse> StartValidationFromQueue()
        {
            User user = business.UserAgent();

            // Authority from requestContext with no claim override.
            Authority authority = await requestContext.GetAuthorityFromRequestAsync();

            return await orderService.StartValidationFromQueueAsync(user, authority);
        }

        [HttpGet("{number}/video-identification-data")]
        public async Task<VideoIdentificationData> GetVideoIdentificationData(string number)
        {
            // Only the query permission is required, but the order still goes through
            // GetAndValidateCanUpdateOrderAsync.
            var order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Consultar_Pedidos);

            return await orderService.GetVideoIdentificationDataAsync(order);
        }

        [HttpPost("{number}/pendency")]
        public async Task OpenOrderPendecy(string number, OrderPendencyRequest request)
        {
            // Opens a pendency under the confirmation permission; the user agent string goes with
            // the request.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Confirmacao);

            await orderService.OpenOrderPendecyAsync(order , requestContext.GetUserAgent(), request);
        }

        [HttpPost("{number}/force-pendency")]
        public async Task ForceOrderPendency(string number, OrderPendencyRequest request)
        {
            // Forced pendency uses the same permission as the normal one; the difference lies in
            // the service method.
            Order order = await this.orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Confirmacao);

            await this.orderService.ForceOrderPendencyAsync(order, request);
        }

        [HttpPost("{number}/declination")]
        public async Task DeclineOrder(string number, OrderDeclinationRequest request)
        {
            // Declines the order under the confirmation permission.
            Order order = await this.orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Confirmacao);

            await this.orderService.DeclineOrderAsync(order, request);
        }

        [HttpPost("{number}/unlock")]
        public async Task Unlock(string number, OrderUnlockRequest request)
        {
            // Simple lookup plus a dedicated unlock permission; the service records the user agent
            // string with the request.
            Order order = await this.orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            await this.authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Pedidos_Desbloquear);

            await this.orderService.UnlockOrderAsync(order, requestContext.GetUserAgent(), request);
        }

        [HttpGet("open")]
        [RequirePermission(Api.Permissions.PE_Consultar_Pedidos_Proprios, false)]
        public async Task<PaginatedSearchResponse<OrderSummary>> GetOpenOrders([FromQuery] PaginatedSearchParams searchParams, [FromQuery] OpenOrderQueryType queryType, [FromQuery] bool videoIdentification)
        {
            // Open validation orders of the acting user, filtered by queryType, the
            // videoIdentification flag and the request's registration authority.
            User user = this.business.UserAgent();

            return await this.orderRepository.SelectOpenValidationOrdersByUserIdAsync(user.Id, queryType, searchParams, await requestContext.GetRegistrationAuthorityFromRequestAsync(), videoIdentification);
        }

        [HttpPost("{number}/unlink-confirmation")]
        public async Task UnlinkConfirmation(string number, UnlinkAgentRequest request)
        {
            Order order = await this.orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            // The Force flag picks the permission: a forced unlink needs
            // PE_Confirmacao_Desvincular_Forcar, a normal one PE_Confirmacao_Desvincular; the
            // request then reaches the service with Force intact.
            if (request.Force)
                await this.authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Confirmacao_Desvincular_Forcar);
            else
                await this.authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Confirmacao_Desvincular);

            await this.orderService.UnlinkConfirmationAsync(order, request);
        }

        [HttpPost("{identifier}/archive")]
        public async Task Archive(string identifier)
        {
            // Addressed by identifier like Get; archiving uses the payment permission.
            Order order = await this.orderRepository.RequiredSelectSimpleByIdentifierAsync(identifier);

            await this.authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Realizar_Pagamentos);

            await this.orderService.ArchiveAsync(order);
        }

        [HttpPost("{identifier}/cancellation")]
        public async Task Cancel(string identifier, OrderCancelRequest request)
        {
            // Cancellation by identifier with its own permission; the request body goes to the
            // service.
            Order order = await this.orderRepository.RequiredSelectSimpleByIdentifierAsync(identifier);

            await this.authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Pedidos_Cancelar);

            await this.orderService.CancelAsync(order, request);
        }

        [HttpPost("{number}/unlink-validation")]
        public async Task UnlinkValidation(string number, UnlinkAgentRequest request)
        {
            Order order = await this.orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            // Same Force-based permission choice as UnlinkConfirmation, using the validation
            // unlink permissions.
            if (request.Force)
                await this.authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao_Desvincular_Forcar);
            else
                await this.authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao_Desvincular);

            await this.orderService.UnlinkValidationAsync(order, request);
        }

        [HttpPost("{number}/issue-type")]
        public async Task ChangeIssueType(string number, ChangeIssueTypeRequest request)
        {
            Order order = await this.orderRepository.RequiredSelectByNumberAsync(number);

            // Changing the issue type needs the certificate issuing edit permission.
            await this.authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Edicao_Emissao_Certificados);

            await this.orderService.ChangeIssueTypeAsync(order, request);
        }

        [HttpGet("{number}/issue-key-one")]
        public async Task<GetIssueKeyOneResponse> GetIssueKeyOne(string number)
        {
            // Throws Project_Issue_Key_1_Disabled before any lookup when the switch is set.
            if (this.orderConfig.Value.DisableIssueKey1)
            {
                throw new ApiException(ErrorCodes.Project_Issue_Key_1_Disabled, "Project is not configured to manage order's issue key 1");
            }

            Order order = await this.orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            // The required permission depends on the caller: a User whose id equals the order's
            // ValidationAgentId needs only the operator variant, and any other agent, including
            // one that is not a User, needs the all-orders variant. Example: user 42 asking for an
            // order validated by 42 needs ..._Operador; user 43 needs ..._Todos.
            Api.Permissions permissions = requestContext.Agent is User user &&
                order.ValidationAgentId == user.Id ? Api.Permissions.PE_Visualizar_Chave1_Emissao_Operador : Api.Permissions.PE_Visualizar_Chave1_Emissao_Todos;

            await this.authorizationService.RequirePermissionAsync(User, order, permissions);

            var result = await this.orderService.GetIssueKeyOneAsync(order);

            return new GetIssueKeyOneResponse
            {
                IssueKey1 = result
            };
        }

        /// <summary>
        /// Older form of v2/issue: checks the start-issuing permission on the order named in the
        /// body, calls the same service method and copies the result into the v1 response.
        /// </summary>
        [HttpPost("issue")]
        public async Task<PrepareCertificateIssuingResponse> PrepareCertificateIssuing(PrepareCertificateIssuingRequest request)
        {
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(request.OrderNumber, false);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao_IniciarEmissao);

            var v2Result = await orderService.PrepareCertificateIssuingBySubjectAsync(request);

            // Failure is cast to the v1 enum, which keeps the underlying number, so both enums
            // must match value for value; Subject fields are renamed to Holder fields.
            return new PrepareCertificateIssuingResponse
            {
                Failure = (PrepareCertificateIssuingFailures?)v2Result.Failure,
                KeySize = v2Result.KeySize,
                State = v2Result.State,
                KeyMediaType = v2Result.KeyMediaType,
                AuthenticationResult = v2Result.AuthenticationResult,
                CertificateFormat = v2Result.CertificateFormat,
                CertificateType = v2Result.CertificateType,

                HolderIdentifier = v2Result.SubjectIdentifier,
                HolderName = v2Result.SubjectName,
                HolderEmailAddress = v2Result.HolderEmailAddress,
                HolderPhone = v2Result.HolderPhone,
                ExpiresIn = v2Result.ExpiresIn,
                IssueByCsr = v2Result.IssueByCsr,
                RequireCsr = v2Result.RequireCsr,
                NonExportableKey = v2Result.NonExportableKey
            };
        }

        [HttpPost("v2/issue")]
        public async Task<PrepareCertificateIssuingResponse2> PrepareCertificateIssuing2(PrepareCertificateIssuingRequest request)
        {
            // Returns the service result as it is, without any field mapping.
            Order order = await orderRepository.SelectSimpleByNumberAsync(request.OrderNumber);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao_IniciarEmissao);

            return await orderService.PrepareCertificateIssuingBySubjectAsync(request);
        }

        [HttpPost("{number}/revocation")]
        public async Task<StartAgentRevocationResponse> StartAgentRevocationOrder(string number, StartAgentRevocationRequest request)
        {
            // Agent revocation start; CompleteAgentRevocationOrder later decodes an agent
            // revocation session from request.State.
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Revogar_Certificado);

            return await this.orderService.StartAgentRevokeCertificateAsync(order, request);
        }

        [HttpPost("revocation")]
        public async Task CompleteAgentRevocationOrder(CompleteAgentRevocationRequest request)
        {
            User user = this.business.UserAgent();

            // The order number comes from the session, and the revoke permission is checked again
            // on that order, so a valid state alone does not complete the revocation.
            AgentRevocationSession session = this.apiSessionProvider.ValidateAndGetAgentRevocationSession(request.State);

            Order order = await orderRepository.RequiredSelectByNumberAsync(session.OrderNumber);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Revogar_Certificado);

            await this.orderService.CompleteAgentRevokeCertificateAsync(user, order, session, request);
        }

        [HttpGet("{number}/latest-similar")]
        public async Task<GetLatestSimilarOrderResponse> GetLatestSimilarOrder(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Query permission before the service looks up the latest similar order.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Consultar_Pedidos);

            return await orderService.GetLatestSimilarOrderAsync(order);
        }

        [HttpGet("{number}/latest-similar-documents")]
        public async Task<GetLatestSimilarOrderResponse> GetLatestSimilarDocumentsOrder(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Same check, returning the latest order with similar documents.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Consultar_Pedidos);

            return await orderService.GetLatestSimilarDocumentsOrderAsync(order);
        }

        [HttpPost("{number}/reuse-order")]
        public async Task ReuseOrder(string number, ReuseOrderRequest request)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // The permission is checked on the target order before the reused order is loaded by
            // the number from the body.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            Order reusedOrder = await orderRepository.RequiredSelectByNumberAsync(request.ReusedOrderNumber);

            // Compares the CertificationAuthorityId of each order's registration authority; for
            // example, a target under CA 3 and a reused order under CA 5 fail with
            // Order_Different_CA.
            if (reusedOrder.RegistrationAuthority.CertificationAuthorityId != order.RegistrationAuthority.CertificationAuthorityId)
            {
                throw new ApiException(ErrorCodes.Order_Different_CA, "The orders must be from the same certification authority");
            }

            await orderService.ReuseOrderAsync(order, reusedOrder);
        }

        [HttpPost("v2/{number}/reuse-order")]
        public async Task<ReuseOrderFailableResponse> ReuseOrderV2(string number, ReuseOrderRequest request)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            Order reusedOrder = await orderRepository.RequiredSelectByNumberAsync(request.ReusedOrderNumber);

            // Same checks as ReuseOrder; the result of ReuseOrderFailableAsync is returned instead
            // of no content.
            if (reusedOrder.RegistrationAuthority.CertificationAuthorityId != order.RegistrationAuthority.CertificationAuthorityId)
            {
                throw new ApiException(ErrorCodes.Order_Different_CA, "The orders must be from the same certification authority");
            }

            return await orderService.ReuseOrderFailableAsync(order, reusedOrder);
        }

        [HttpPost("{number}/csr")]
        public async Task<UploadCsrResponse> UploadCsr(string number, UploadCsrRequest request)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Uploading a CSR needs the validation permission.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            return await orderService.UploadCsrAsync(order, request);
        }

        [HttpGet("{number}/csr/info")]
        public async Task<CsrModel> GetCsrInfo(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Consultar_Pedidos);

            // The service returns a parsed CSR, which mc converts to CsrModel.
            Melsano.Pki.Csr csr = await this.orderService.GetCsrAsync(order);

            return mc.ToModel(csr);
        }

        [HttpDelete("{number}/csr")]
        public async Task DeleteCsr(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Deleting the CSR uses the same validation permission as uploading it.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            await this.orderService.DeleteCsrAsync(order);
        }

        [HttpPost("{number}/fill-from-csr-request")]
        public async Task FillFromCsr(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Fills order data from the stored CSR.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            await orderService.FillFromCsrAsync(order);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/csr")]
        public async Task<IActionResult> GetCsr(string number, [FromQuery] bool preview = true)
        {
            // Access-ticket download of the CSR file.
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            var (stream, ext, fileName) = await orderService.GetCsrFileAsync(order);

            return preview ?
                File(stream, fileName) : File(stream, fileName, ext);
        }

        [HttpPost("{number}/customer-account")]
        public async Task EditCustomerAccount(string number, EditCustomerAccountRequest request)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Customer account edits need their own permission.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_AlterarContaCliente);

            await orderService.EditCustomerAccountAsync(order, request);
        }

        [HttpPost("{number}/video-conference")]
        public async Task<StartVideoConferenceResponse> StartVideoConference(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            // Starts a video conference under the validation permission; the user agent string
            // goes to the service.
            return await orderService.StartVideoConferenceAsync(order, requestContext.GetUserAgent());
        }

        [HttpPost("{number}/video-conference/invite")]
        public async Task SendVideoConferenceEmailInvite(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            // Sends the e-mail invitation for the order's video conference.
            await this.orderService.SendVideoConferenceEmailInviteAsync(order);
        }

        [HttpPost("{number}/video-conference/complete")]
        public async Task CompleteVideoConference(string number, CompleteVideoConferenceRequest request)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            // Completes the video conference with the given request.
            await this.orderService.CompleteVideoConferenceAsync(order, request);
        }

        /// <summary>
        /// Rooted at /api outside the order prefix; requires only PE_Default and forwards the body
        /// to the service.
        /// </summary>
        [HttpPost("/api/jitsi/video-conference-uploaded")]
        [RequirePermission(Api.Permissions.PE_Default, false)]
        public async Task VideoConferenceUploadedWebhook(VideoConferenceUploadedRequest request)
        {
            await orderService.OnVideoconferenceUploadedAsync(request);
        }

        [AuthorizeByAccessTicket]
        [HttpPost("{number}/video-conference/{videoConferenceNumber}/join")]
        public async Task<JoinVideoConferenceResponse> JoinVideoConference(string number, string videoConferenceNumber)
        {
            // Access-ticket action: the order comes from the route and the service receives the
            // video conference number as given.
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            return orderService.JoinVideoConference(order, videoConferenceNumber);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("liveness-images/{id}/legacy")]
        public async Task<IActionResult> GetLegacyLivenessImage(Guid id, [FromQuery] bool preview = true)
        {
            // Legacy liveness image addressed by id, with no order lookup.
            var (stream, ext, fileName) = await orderService.GetLegacyLivenessImageAsync(id);

            return preview ?
                File(stream, fileName) : File(stream, fileName, ext);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("liveness-sessions/{id}")]
        public async Task<IActionResult> GetLivenessImage(Guid id, [FromQuery] bool preview = true)
        {
            // Liveness session image by id; preview sends bytes with their content type, otherwise
            // the name becomes the download name.
            var (fileBytes, fileName, contentType) = await orderService.GetLivenessImageAsync(id);

            return preview ?
                File(fileBytes, contentType) : File(fileBytes, contentType, fileName);
        }

        [HttpGet("{number}/liveness-image/content")]
        public async Task<FileContentModel> GetLastLivenessImageContent(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            // Returns the content as a model instead of a file response, after the validation
            // permission.
            return await this.orderService.GetLastLivenessImageContentAsync(order);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("/api/video-conference/{id}/action")]
        public async Task<VideoConferenceHolderActionModel> GetVideoConferenceAction(Guid id)
        {
            // Loaded by video conference id; the holder action is built synchronously.
            VideoConference videoConference = await orderRepository.SelectVideoConferenceAsync(id);

            return orderService.GetVideoConferenceHolderAction(videoConference);
        }

        [AuthorizeByAccessTicket]
        [HttpPost("/api/video-conference/{id}/upload")]
        public async Task UploadVideoConferenceImage(Guid id, FileContentModel request)
        {
            // Access-ticket image upload to the video conference loaded by id.
            VideoConference videoConference = await orderRepository.SelectVideoConferenceAsync(id);

            await orderService.UploadVideoConferenceImageAsync(videoConference, request);
        }

        [AuthorizeByAccessTicket]
        [HttpPost("/api/video-conference/{id}/agreement-acceptance")]
        public async Task VideoConferenceAgreementAcceptance(Guid id)
        {
            // Records agreement acceptance for the video conference loaded by id.
            VideoConference videoConference = await orderRepository.SelectVideoConferenceAsync(id);

            await orderService.VideoConferenceAcceptAgreementAsync(videoConference);
        }

        [HttpGet("/api/video-conference/{id}")]
        public async Task<VideoConferenceModel> GetVideoConference(Guid id)
        {
            VideoConference videoConference = await orderRepository.SelectVideoConferenceAsync(id);

            // The permission is checked against the order attached to the video conference.
            await authorizationService.RequirePermissionAsync(User, videoConference.Order, Api.Permissions.PE_Consultar_Pedidos);

            return mc.ToModel(videoConference);
        }

        [HttpPost("{number}/bypass-liveness")]
        public async Task BypassLiveness(string number)
        {
            // Bypassing liveness uses the validation permission and lookup together.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            await this.orderService.BypassLivenessAsync(order);
        }

        [HttpPost("{number}/photo")]
        public async Task<SubmitPhotoResponse> SubmitVideoConferencePhoto(string number, FaceContentModel request)
        {
            // The MIME type check runs before the acting user is read and before the order is
            // loaded.
            mimeTypeService.EnsureIsAllowed(request.MimeType);

            var user = business.UserAgent();

            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            return await orderService.SubmitVideoConferencePhotoAsync(user, order, request);
        }

        [AuthorizeByAccessTicket]
        [HttpPost("{number}/video-conference/{videoConferenceNumber}/user-acceptance")]
        public async Task<AcceptVideoConferenceTermsResponse> AcceptVideoConferenceTerms(string number, string videoConferenceNumber, ValidateSuccessOtpRequest request)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Access-ticket action taking an OTP success request; the video conference number goes
            // to the service with the order.
            return await orderService.AcceptVideoConferenceTermsAsync(order, videoConferenceNumber, request);
        }

        [HttpPost("{number}/query-cnpj-enterprise")]
        public async Task<QueryCnpjEnterpriseResponse> QueryCnpjEnterprise(string number)
        {
            var user = this.business.UserAgent();

            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Querying the company registry requires its own permission; the acting user is passed
            // along.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Permitir_Consulta_CNPJ);

            return await this.orderService.QueryCnpjEnterpriseAsync(user, order);
        }

        [HttpGet("{number}/ps-bio/operation-type")]
        public async Task<Api.NorletraPSBio.GetOperationResponse> GetOperation(string number)
        {
            // Simple lookup with false, then the validation permission before the ps-bio operation
            // type is fetched.
            Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(number, false);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            return await orderService.GetNorletraPSBioOperationAsync(order);
        }

        [HttpPost("ps-bio/enroll")]
        public async Task<Api.NorletraPSBio.AppEnrollResponse> NorletraPSBioEnroll(Api.NorletraPSBio.AppTransctionRequest request)
        {
            // The enroll session from the state gives the order number; both boolean arguments are
            // true, as in verify.
            EnrollSession session = apiSessionProvider.ValidateAndGetEnrollSession(request.State);

            Order order = await orderRepository.RequiredSelectByNumberAsync(session.OrderNumber);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            return await this.orderService.NorletraPSBioEnrollAsync(order, request.Biometrics, true, true);
        }

        [HttpPost("ps-bio/verify")]
        public async Task<Api.NorletraPSBio.AppVerifyResponse> NorletraPSBioVerify(Api.NorletraPSBio.AppTransctionRequest request)
        {
            // Verify session supplies the order number; the permission check matches enroll.
            VerifySession session = apiSessionProvider.ValidateAndGetVerifySession(request.State);

            Order order = await orderRepository.RequiredSelectByNumberAsync(session.OrderNumber);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            return await orderService.NorletraPSBioVerifyAsync(order, request.Biometrics, true, true);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/ps-bio/report")]
        public async Task<IActionResult> GenerateNorletraPSBioReport(string number, [FromQuery] bool preview = true)
        {
            // Access-ticket report of the ps-bio result, loaded with the full lookup.
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            var (stream, ext, fileName) = await orderService.GenerateNorletraPSBioReportAsync(order);

            return preview ?
                File(stream, fileName) : File(stream, fileName, ext);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/ps-bio/cpf-exists-report")]
        public async Task<IActionResult> GenerateNorletraPSBioCpfExistsReport(string number, [FromQuery] bool preview = true)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Same pattern for the CPF existence report.
            var (stream, ext, fileName) = await orderService.GenerateNorletraPSBioCpfExistsReportAsync(order);

            return preview ?
                File(stream, fileName) : File(stream, fileName, ext);
        }

        [HttpPost("{number}/update-ps-bio-transaction-status")]
        public async Task UpdateOrderBiometricTransactionStatus(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Updating the biometric transaction status has a dedicated permission.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Atualiza_Biometria);

            await this.orderService.UpdateOrderBiometricTransactionStatusAsync(order);
        }

        [HttpGet("{number}/biometrics")]
        public async Task<Api.NorletraPSBio.BiometricsData> GetBiometricsData(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Query permission before the biometrics data is returned.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Consultar_Pedidos);

            return await orderService.GetBiometricsDataAsync(order);
        }

        [HttpPost("{number}/pre-validation/release-attempts")]
        public async Task ReleasePreValidationAttempts(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Releasing pre-validation attempts needs the repair permission, not plain validation.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao_Reparo);

            await orderService.ReleasePreValidationAttemptsAsync(order);
        }

        [HttpPost("{number}/pre-validation/redo")]
        public async Task RequestPreValidationRedo(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Asking for a pre-validation redo needs only the validation permission.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            await orderService.RequestPreValidationRedoAsync(order);
        }

        [HttpPost("{number}/biometrics/reset")]
        public async Task ResetBiometricsData(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            // The reset takes a BrazilOrder, so any other order type is rejected with
            // Order_Should_Be_BrOrder.
            if (order is not BrazilOrder brOrder)
                throw new ApiException(ErrorCodes.Order_Should_Be_BrOrder, "Order should be BrazilOrder");

            // Runs after the type check and before the reset, which is then called with true and
            // false.
            this.orderService.EnsureOrderDataIsEditable(order);

            await this.orderService.ResetNorletraPSBioStatusAsync(brOrder, true, false);
        }

        /// <summary>
        /// The second RequirePermission argument is true here, unlike the false used elsewhere in
        /// this controller.
        /// </summary>
        [HttpPost("ps-bio/webhook")]
        [RequirePermission(Api.Permissions.PE_Webhook_Hablitar_Biometria, true)]
        public async Task NorletraPSBioWebhook(Api.NorletraPSBio.BiometricTransactionStatusData request)
        {
            await this.orderService.NorletraPSBioWebhookAsync(request);
        }

        [HttpPost("{number}/video-conference/action")]
        public async Task UpdateVideoConferenceActionStep(string number, UpdateVideoConferenceActionStep request)
        {
            var order = await this.orderRepository.RequiredSelectByNumberAsync(number);

            // Validation permission before the video conference action step is updated.
            await this.authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            await this.orderService.UpdateVideoConferenceActionStepAsync(order, request);
        }

        [HttpGet("video-conferences/{id}/latest-uploaded-image")]
        public async Task<LatestUploadedImageDataResponse?> GetLatestUploadedImageDataUrl(Guid id)
        {
            // Loaded by video conference id; the permission is checked against its order.
            var videoConference = await orderRepository.SelectVideoConferenceAsync(id);

            await authorizationService.RequirePermissionAsync(User, videoConference.Order, Api.Permissions.PE_Consultar_Pedidos);

            // The nullable return type lets the service return null.
            return await orderService.GetLatestUploadedImageDataUrlAsync(videoConference);
        }

        [HttpPost("{number}/zip-file/generate")]
        public async Task<GenerateZipFileResponse> GenerateZipFile(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Consultar_Pedidos);

            // Generation and download are split: this call returns a response from the service,
            // and GetZipFile later streams the archive by id.
            return await orderService.GenerateZipFileAsync(order);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/zip-file/{id}")]
        public async Task<IActionResult> GetZipFile(string number, Guid id)
        {
            // The zip id alone selects the archive; number only names the download, e.g. 123 gives
            // 123.zip.
            Stream zipFileStream = await orderService.GetZipFileAsync(id);

            return File(zipFileStream, "application/zip", number + ".zip");
        }

        [HttpPost("{number}/audit-trail/generate")]
        public async Task<GenerateAuditTrailResponse> GenerateAuditTrail(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Consultar_Pedidos);

            // Same split as the zip file, for the audit trail.
            return await orderService.GenerateAuditTrailFileAsync(order);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/audit-trail/{id}")]
        public async Task<IActionResult> GetAuditTrail(string number, Guid id)
        {
            Stream zipFileStream = await orderService.GetAuditTrailFileAsync(id);

            // The id selects the document; the name is the AuditTrail base name, a hyphen, the
            // number and .pdf.
            return File(zipFileStream, "application/pdf", fileNames.Value.AuditTrail + "-" + number + ".pdf");
        }

        [HttpPost("{number}/saf")]
        public async Task UpdateOrderSafStep(string number, OrderSafValidationStepRequest request)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Every SAF update needs the validation permission.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao);

            if (request.Suspected)
            {
                // Marking the order Suspected also needs the manual-suspect permission, checked
                // second.
                await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao_SuspeitoManual);
            }

            await orderService.UpdateOrderSafStepAsync(order, request);
        }

        [HttpPost("{number}/saf/redo")]
        public async Task RedpSafStep(string number)
        {
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            // Redoes the SAF step after the validation permission and lookup.
            await orderService.RedoSafStepAsync(order);
        }

        [HttpGet("{number}/validation/saf")]
        public async Task<PaginatedSearchResponse<Api.Saf.SafOccurrenceSummary>> ValidationSafListPaginated(string number, [FromQuery] Api.Saf.ValidationSafListPaginatedSearchParams searchParams)
        {
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            // Lists SAF occurrences for the order with the given paging.
            return await orderService.ValidationSafListPaginatedAsync(searchParams, order);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/saf-report-by-query")]
        public async Task<IActionResult> GetSafReportByQuery(string number, [FromQuery] bool preview = true)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // The service writes the PDF into a MemoryStream held by the controller.
            MemoryStream buffer = new MemoryStream();

            await orderService.GenerateSafReportByQueryAsync(order, buffer);

            // Rewinds to 0 after writing; otherwise the response would start at the end of the
            // buffer and send nothing.
            buffer.Seek(0, SeekOrigin.Begin);

            // Download name is SafSearchReportByQuery, a hyphen, the order number and .pdf.
            return preview ?
                File(buffer, "application/pdf") : File(buffer, "application/pdf", fileNames.Value.SafSearchReportByQuery + "-" + order.Number + ".pdf");
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/saf-report-by-order-data")]
        public async Task<IActionResult> GetSafReportByOrder(string number, [FromQuery] bool preview = true)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            MemoryStream buffer = new MemoryStream();

            // Same buffer and rewind sequence as the by-query report, using order data.
            await orderService.GenerateSafReportByOrderDataAsync(order, buffer);

            buffer.Seek(0, SeekOrigin.Begin);

            return preview ?
                File(buffer, "application/pdf") : File(buffer, "application/pdf", fileNames.Value.SafSearchReportByOrderData + "-" + order.Number + ".pdf");
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/liveness-trail/legacy")]
        public async Task<IActionResult> GetLegacyLivenessTrail(string number)
        {
            // Trail downloads have no preview switch; the extension is always passed.
            Order order = await orderRepository.SelectByNumberAsync(number);

            var (stream, ext, fileName) = await orderService.GetLegacyLivenessTrailAsync(order);

            return File(stream, fileName, ext);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/liveness-trail")]
        public async Task<IActionResult> GetLivenessTrail(string number)
        {
            Order order = await orderRepository.SelectByNumberAsync(number);

            // Current liveness trail, in the same shape as the legacy one.
            var (stream, ext, fileName) = await orderService.GetLivenessTrailAsync(order);

            return File(stream, fileName, ext);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/video-conference/face-authentication/trail")]
        public async Task<IActionResult> GetFaceAuthenticationTrail(string number)
        {
            Order order = await orderRepository.SelectByNumberAsync(number);

            // Face authentication trail of the order's video conference.
            var (stream, ext, fileName) = await orderService.GetFaceAuthenticationTrailAsync(order);

            return File(stream, fileName, ext);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("{number}/pre-validation/document-capture/trail")]
        public async Task<IActionResult> GetPreValidationDocumentCaptureTrail(string number)
        {
            Order order = await orderRepository.SelectByNumberAsync(number);

            // Document capture trail from pre-validation.
            var (stream, ext, fileName) = await orderService.GetPreValidationDocumentCaptureTrailAsync(order);

            return File(stream, fileName, ext);
        }

        [HttpPost("{number}/video-conference/face-authentication/release")]
        public async Task ReleaseFaceAuthenticationAttempts(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Releasing face authentication attempts needs the face authentication bypass
            // permission.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao_Bypass_Autenticacao_Facial);

            await orderService.ReleaseFaceAuthenticationAttemptsAsync(order);
        }

        [HttpPost("{number}/unflag-auto-suspected-request")]
        public async Task UnflagAutomaticSafSuspect(string number, UnflagAutomaticSafSuspectRequest request)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Removing the automatic suspect flag has a dedicated permission.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao_Remover_Flag_Suspeito_Automatico);

            await orderService.UnflagAutomaticSafSuspectAsync(order, request);
        }

        [HttpPost("{number}/unflag-alert")]
        public async Task UnflagAlert(string number, UnflagAlertRequest request)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Removing the attention flag has a dedicated permission.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao_Remover_Flag_Atencao);

            await orderService.UnflagAlertAsync(order, request);
        }

        [DocumentedApi]
        [HttpGet("status-transitions")]
        [RequirePermission(Api.Permissions.PE_Consulta_Status_Pedidos, false)]
        public async Task<PaginatedSearchResponse<OrderStatusTransitionModel>> ListOrderStatusTransitionsByAgent([FromQuery] OrderStatusTransitionSearchParams searchParams)
        {
            // No order is involved; the filters come from the query parameters alone.
            return await orderService.ListOrderStatusTransitionsByAgentAsync(searchParams);
        }

        [HttpGet("{number}/status-transitions")]
        public async Task<PaginatedSearchResponse<OrderStatusTransitionModel>> ListOrderStatusTransitions(string number, [FromQuery] PaginatedSearchParams searchParams)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Status transitions of one order, behind the status query permission.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Consulta_Status_Pedidos);

            return await orderService.ListOrderStatusTransitionsAsync(order, searchParams);
        }

        [HttpPost("{number}/validation-step/check-completion")]
        public async Task<CheckValidationStepCompletionResponse> CheckAndUpdateValidationStepCompletion(string number)
        {
            // Checks and updates the validation step under the validation permission.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            return await orderService.CheckAndUpdateValidationStepCompletionAsync(order);
        }

        [HttpGet("{number}/holder/email-validation")]
        public async Task<OtpStatusResponse> GetHolderEmailValidationStatus(string number)
        {
            // Read-only, but it goes through GetAndValidateCanUpdateOrderAsync with the query
            // permission.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Consultar_Pedidos);

            return await orderService.GetHolderEmailValidationStatusAsync(order);
        }

        [HttpPost("{number}/holder/email-validation/send")]
        public async Task<SendOtpResponse> ResendHolderEmailValidationInvite(string number)
        {
            // Resending the e-mail validation invite needs the validation permission.
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            return await orderService.ResendHolderEmailValidationInviteAsync(order);
        }

        [HttpGet("{number}/pre-validation/link")]
        public async Task<PreValidationLinkResponse> GetPreValidationLink(string number)
        {
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            // The link is built synchronously from the order.
            return orderService.GetPreValidationLink(order);
        }

        [HttpGet("{number}/validations")]
        public async Task<List<Api.DocumentValidation.DocumentValidationModel>?> List(string number)
        {
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Consultar_Pedidos);
            // The repository is called with false and true as its flags.
            List<DocumentValidation> documentValidationList = await documentValidationRepository.ListByOrderAsync(order, false, true);
            // A null list yields null; otherwise each DocumentValidation is converted through
            // mc.ToModel in order.
            return documentValidationList?.ConvertAll(mc.ToModel);
        }

        [HttpPost("{number}/start-validation")]
        public async Task StartOrderValidation(string number)
        {
            Order order = await orderService.GetAndValidateCanUpdateOrderAsync(number, User, Api.Permissions.PE_Validacao);

            // Starts document validation for the order.
            await orderService.ValidateDocumentsAsync(order);
        }

        [HttpPost("validations/{id}/check-status")]
        public async Task CheckStatus(Guid id)
        {
            // The order is included with the validation so that the permission can be checked
            // against it.
            DocumentValidation documentValidation = await documentValidationRepository.RequiredSelectByIdAsync(id, DocumentValidationIncludes.Order);

            await authorizationService.RequirePermissionAsync(User, documentValidation.Order, Api.Permissions.PE_Consultar_Pedidos);

            await documentValidationService.CheckStatusValidationAsync(documentValidation);
        }

        [AuthorizeByAccessTicket]
        [HttpGet("validations/{id}/report")]
        public async Task<IActionResult> GetDocumentValidationReport(Guid id, [FromQuery] bool preview = true)
        {
            // Access-ticket report of a document validation, loaded together with its order.
            var documentValidation = await documentValidationRepository.RequiredSelectByIdAsync(id, DocumentValidationIncludes.Order);

            var (stream, ext, fileName) = await documentValidationService.GenerateDocumentValidationReportAsync(documentValidation);

            return preview ?
                File(stream, fileName) : File(stream, fileName, ext);
        }

        #region Issuer

        [HasIssuerSession]
        [HttpPost("issuer/video-identification/complete")]
        public async Task<CompleteVideoIdentificationResponse> CompleteVideoIdentification()
        {
            // The order id claim from the issuer token identifies the order.
            var orderId = User.GetOrderId() ?? throw new ApiException(ErrorCodes.AuthenticationFailed, "Issuer token is not valid");

            Order order = await orderRepository.RequiredSelectByIdAsync(orderId);

            // true is passed here, the same as in IssuerUpdateHolderDocuments.
            orderService.ValidateVideoIdentificationIssuerSession(order, true);

            return await orderService.CompleteVideoIdentificationAsync(order, User);
        }

        [HttpPost("{number}/video-identification/accept-terms")]
        public async Task AcceptVideoIdentificationTerms(string number)
        {
            Order order = await orderRepository.RequiredSelectByNumberAsync(number);

            // Agent path for accepting the video identification terms, with a dedicated
            // permission.
            await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.PE_Validacao_AceiteTermo);

            await orderService.AcceptVideoIdentificationTermsAsync(order);
        }

        [HasIssuerSession]
        [HttpPost("issuer/video-identification/accept-terms")]
        public async Task IssuerAcceptVideoIdentificationTerms(ValidateSuccessOtpRequest request)
        {
            var orderId = User.GetOrderId() ?? throw new ApiException(ErrorCodes.AuthenticationFailed, "Issuer token is not valid");

            Order order = await orderRepository.RequiredSelectByIdAsync(orderId);

            // false is passed here, unlike the other issuer handlers, before the OTP request
            // reaches the service.
            orderService.ValidateVideoIdentificationIssuerSession(order, false);

            await orderService.IssuerAcceptVideoIdentificationTermsAsync(order, request);
        }

        [HasIssuerSession]
        [HttpPost("issuer/validate-token")]
        public async Task<IssuerValidateTokenResponse> ValidateIssuerToken()
        {
            // A token without the order id claim is rejected before the service validates it.
            var orderId = User.GetOrderId() ?? throw new ApiException(ErrorCodes.AuthenticationFailed, "Issuer token is not valid");

            Order order = await orderRepository.RequiredSelectByIdAsync(orderId);

            return await orderService.ValidateIssuerTokenAsync(User);
        }

        [HasIssuerSession]
        [HttpGet("issuer/phone-number/validation")]
        public bool ValidateIssuerPhoneNumber([FromQuery] string phoneNumber)
        {
            // Synchronous check of a phone number from the query string; the boolean is returned
            // directly.
            return userService.ValidatePhoneNumber(phoneNumber);
        }

        [HasIssuerSession]
        [HttpPost("issuer/files/upload")]
        [DisableFormValueModelBinding]
        public async Task<IActionResult> UploadIssuerFile(string ticket = null)
        {
            // Form value binding is disabled so that the request body is left for uploadService;
            // the file is tagged with the token's sub claim, which may be null.
            FileModel file = await uploadService.UploadAsync(Request, ticket, User.FindFirst("sub")?.Value);

            return Ok(file);
        }

        [HasIssuerSession]
        [HttpPost("issuer/files/upload/segmented-upload-ticket")]
        public async Task<IActionResult> StartUploadIssuerFileSegment()
        {
            // Returns the ticket as a JSON string, which UploadIssuerFile accepts as its ticket
            // parameter.
            string ticket = await uploadService.StartSegmentedUploadAsync();

            return new JsonResult(ticket);
        }

        [HasIssuerSession]
        [HttpPost("issuer/files/validation")]
        public List<UploadInspectionResultModel> InspectIssuerFile(List<UploadInspectionModel> uploads)
        {
            // Issuer session only; the inspection is the same one the public document endpoint
            // uses.
            return inspectUploads(uploads);
        }

        private List<UploadInspectionResultModel> inspectUploads(List<UploadInspectionModel> uploads)
        {
            // Null or empty input yields an empty list instead of an error.
            if (uploads == null || uploads.Count < 1)
            {
                return new List<UploadInspectionResultModel>();
            }

            // One result per upload in the same order, each with two separate flags: whether the
            // content type is allowed, and whether the file name extension fits that type. Invalid
            // uploads are reported, not thrown.
            return uploads.ConvertAll(u => new UploadInspectionResultModel
            {
                IsContentTypeValid = mimeTypeService.IsAllowed(u.ContentType),

                IsExtensionValid = mimeTypeService.IsFilenameExtensionValid(u.ContentType, u.Name),
            });
        }

        #endregion

        #region AnonymoysApi

        [AllowAnonymous]
        [HttpPost("public/issue")]
        public async Task<PrepareCertificateIssuingResponse2> PrepareCertificateIssuing(PublicPrepareCertificateIssuingRequest request)
        {
            // The captcha is checked before the anonymous issuing request reaches the service.
            await captchaService.EnsureValidResponseAsync(request.Captcha);

            return await orderService.PrepareCertificateIssuingBySubjectAsync(request);
        }

        [AllowAnonymous]
        [HttpPost("public/reinstall")]
        public async Task<PublicReinstallCertificateResponse> ReinstallCertificate(PublicReinstallCertificateRequest request)
        {
            // Captcha before the public reinstall.
            await captchaService.EnsureValidResponseAsync(request.Captcha);

            return await this.orderService.PublicReinstallCertificateAsync(request);
        }

        [AllowAnonymous]
        [HttpPost("public/agreement/signature")]
        public async Task<StartCertificateIssuingResponse> StartCertificateIssuing(PublicStartCertificateIssuingRequest request)
        {
            // The preparation session is checked with null and then the remote media type, while
            // the pin and user endpoints pass those two arguments the other way round.
            IssuePreparationSession session = this.apiSessionProvider.ValidateAndGetIssuePreparationSession(request.State,
                null, Api.KeyMediaTypes.Remote_ADSS);

            Order order = await orderRepository.RequiredSelectByNumberAsync(session.OrderNumber);

            return await this.orderService.StartCertificateIssuingBySubjectAsync(order, request);
        }

        [AllowAnonymous]
        [HttpPost("public/agreement")]
        public async Task<CompleteCertificateIssuingResponse> CompleteCertificateIssuing(CompleteCertificateIssuingRequest request)
        {
            var session = this.apiSessionProvider.ValidateAndGetIssuingSession(request.State);

            // Issuing session from the state; false marks the anonymous path, where
            // CompleteCertificateIssuingByAgent passes true.
            Order order = await orderRepository.SelectByNumberAsync(session.OrderNumber);

            return await this.orderService.CompleteCertificateIssuingAsync(order, request, session, false);
        }

        [AllowAnonymous]
        [HttpPost("public/online-issuance")]
        public async Task<PrepareOnlineIssuanceResponse> PrepareOnlineIssuance(PublicPrepareOnlineIssuanceRequest request)
        {
            // Captcha-guarded first step of online issuance; later steps are driven by state.
            await captchaService.EnsureValidResponseAsync(request.Captcha);

            return await orderService.PrepareOnlineIssuanceAsync(request);
        }

        [AllowAnonymous]
        [HttpPost("public/online-issuance/signature")]
        public async Task<StartOnlineIssuanceResponse> StartOnlineIssuance(StartOnlineIssuanceRequest request)
        {
            // Preparation session checked without media type arguments, unlike the other issuing
            // steps.
            IssuePreparationSession session = this.apiSessionProvider.ValidateAndGetIssuePreparationSession(request.State);

            Order order = await orderRepository.RequiredSelectByNumberAsync(session.OrderNumber);

            return await this.orderService.StartOnlineIssuanceAsync(order, request);
        }

        [AllowAnonymous]
        [HttpPost("public/online-issuance/agreement-signature")]
        public async Task<SignOnlineIssuanceAgreementResponse> SignOnlineIssuanceAgreement(SignOnlineIssuanceAgreementRequest request)
        {
            // The online issuance session gives the order number; the session also reaches the
            // service.
            var session = this.apiSessionProvider.ValidateAndGetOnlineIssuanceSession(request.State);

            Order order = await orderRepository.RequiredSelectByNumberAsync(session.OrderNumber);

            // The service receives the order, the request and the decoded session.
            return await this.orderService.SignOnlineIssuanceAgreementAsync(order, request, session);
        }

        [AllowAnonymous]
        [HttpPost("public/online-issuance/issue")]
        public async Task<CompleteCertificateIssuingResponse> CompleteOnlineIssuance(CompleteOnlineIssuanceRequest request)
        {
            // The agreement session from the previous step gives the order number.
            OnlineIssuanceAgreementSession session = this.apiSessionProvider.ValidateAndGetOnlineIssuanceAgreementSession(request.State);

            Order order = await orderRepository.RequiredSelectByNumberAsync(session.OrderNumber);

            return await this.orderService.CompleteOnlineIssuanceAsync(order, request, session);
        }

        [AllowAnonymous]
        [HttpPost("public/adss/pin")]
        public async Task<StartAdssCertificateIssuingResponse> StartAdssCertificateIssuing(StartAdssCertificateIssuingRequest request)
        {
            // Session checked with the remote media type first and null second.
            IssuePreparationSession session = this.apiSessionProvider.ValidateAndGetIssuePreparationSession(request.State,
                Api.KeyMediaTypes.Remote_ADSS, null);

            Order order = await orderRepository.RequiredSelectByNumberAsync(session.OrderNumber);

            return await this.orderService.StartAdssCertificateIssuingAsync(order, request, session);
        }

        [AllowAnonymous]
        [HttpPost("public/adss/pin/recovery")]
        public async Task<StartAdssOtpAuthResponse> StartAdssPinRecovery(StartAdssPinRecoveryRequest request)
        {
            IssuePreparationSession session = this.apiSessionProvider.ValidateAndGetIssuePreparationSession(request.State,
                Api.KeyMediaTypes.Remote_ADSS, null);

            // Only the account user id from the session is used; no order is loaded.
            return await this.adssService.StartPasswordRecoveryAsync(session.AdssUserId);
        }

        [AllowAnonymous]
        [HttpPost("public/adss/pin/recovery/confirmation")]
        public async Task<CompleteAdssOtpAuthResponse> CompleteAdssPinRecovery(CompleteAdssPinRecoveryRequest request)
        {
            IssuePreparationSession session = apiSessionProvider.ValidateAndGetIssuePreparationSession(request.State,
                Api.KeyMediaTypes.Remote_ADSS, null);

            // Completes recovery with the new pin and both OTPs, for the user id from the session.
            return await this.adssService.CompletePasswordRecoveryAsync(session.AdssUserId, request.NewPin, request.SmsOtp, request.EmailOtp);
        }

        [AllowAnonymous]
        [HttpPost("public/adss/user")]
        public async Task<ChangeIssuingSessionAdssUserResponse> ChangeIssuingSessionAdssUser(ChangeIssuingSessionAdssUserRequest request)
        {
            IssuePreparationSession session = this.apiSessionProvider.ValidateAndGetIssuePreparationSession(request.State,
                Api.KeyMediaTypes.Remote_ADSS, null);

            // Changes the session's account user to the new e-mail address.
            return await this.orderService.ChangeIssuingSessionAdssUserAsync(session, request.NewEmailAddress);
        }

        [AllowAnonymous]
        [HttpPost("public/adss/user/phone")]
        public async Task<StartAdssOtpAuthResponse> StartUpdateAdssUserPhone(StartUpdateAdssUserPhoneRequest request)
        {
            IssuePreparationSession session = this.apiSessionProvider.ValidateAndGetIssuePreparationSession(request.State,
                Api.KeyMediaTypes.Remote_ADSS, null);

            // Starts a phone change with the new number and the pin.
            return await this.adssService.StartUpdateUserPhoneAsync(session.AdssUserId, request.NewPhoneNumber, request.Pin);
        }

        [AllowAnonymous]
        [HttpPost("public/adss/user/phone/validation")]
        public bool ValidateUserPhone(ValidateAdssUserPhoneRequest request)
        {
            // The state is checked against the remote media type before the phone number is
            // checked.
            IssuePreparationSession session = this.apiSessionProvider.ValidateAndGetIssuePreparationSession(request.State,
                Api.KeyMediaTypes.Remote_ADSS, null);

            return this.userService.ValidatePhoneNumber(request.NewPhoneNumber);
        }

        [AllowAnonymous]
        [HttpPost("public/adss/user/phone/confirmation")]
        public async Task<CompleteUpdateAdssUserPhoneResponse> CompleteUpdateAdssUserPhone(CompleteAdssOtpAuthRequest request)
        {
            IssuePreparationSession session = apiSessionProvider.ValidateAndGetIssuePreparationSession(request.State,
                Api.KeyMediaTypes.Remote_ADSS, null);

            // Completes the phone change with the SMS and e-mail OTPs.
            return await this.adssService.CompleteUpdateUserPhoneAsync(session.AdssUserId, request.SmsOtp, request.EmailOtp);
        }

        [AllowAnonymous]
        [HttpPost("public/revocation")]
        public async Task<StartRevocationResponse> StartPublicRevocation(PublicStartRevocationRequest request)
        {
            // Captcha before a public revocation starts.
            await captchaService.EnsureValidResponseAsync(request.Captcha);

            return await orderService.StartPublicRevocationAsync(request);
        }

        [AllowAnonymous]
        [HttpPost("public/revocation/complete")]
        public async Task CompletePublicRevocation(CompleteRevocationRequest request)
        {
            // The request goes to the service with no captcha or session decoding in the
            // controller.
            await orderService.CompletePublicRevocationAsync(request);
        }

        [AllowAnonymous]
        [HttpGet("public/certificate-search/brazil")]
        public async Task<PublicCertificateSearchResponse> PublicCertificateSearchBrazil([FromQuery] PublicCertificateSearchBrazilRequest searchParams)
        {
            // Captcha before the public search by Brazilian data.
            await captchaService.EnsureValidResponseAsync(searchParams.Captcha);

            return await orderService.PublicCertificateSearchBrazilAsync(searchParams);
        }

        [AllowAnonymous]
        [HttpGet("public/certificate-search/paraguay")]
        public async Task<PublicCertificateSearchResponse> PublicCertificateSearchParaguay([FromQuery] PublicCertificateSearchParaguayRequest searchParams)
        {
            // Captcha before the public search by Paraguayan data.
            await captchaService.EnsureValidResponseAsync(searchParams.Captcha);

            return await orderService.PublicCertificateSearchParaguayAsync(searchParams);
        }

        [AllowAnonymous]
        [HttpGet("public/certificate")]
        public async Task<IActionResult> PublicDownloadCertificate([FromQuery] DownloadCertificateRequest request)
        {
            // Download session from the query state gives the order number.
            var session = this.apiSessionProvider.ValidateAndGetDownloadCertificateSession(request.State);

            Order order = await orderRepository.RequiredSelectByNumberAsync(session.OrderNumber);

            // The download option from the query goes to the service with the order; the result is
            // sent as an attachment.
            var (fileBytes, fileName, contentType) = await this.orderService.PublicDownloadCertificateAsync(order, request.DownloadOption);

            return File(fileBytes, contentType, fileName);
        }

        [AllowAnonymous]
        [HttpPost("public/holder/email-validation/accept")]
        public async Task<AcceptHolderEmailValidationResponse> AcceptHolderEmailValidation(ValidateSuccessOtpRequest request)
        {
            // The OTP success session gives the order id; the raw state string also goes to the
            // service.
            OtpSuccessSession otpSession = this.apiSessionProvider.ValidateAndGetOtpSuccessSession(request.State);

            Order order = await orderRepository.RequiredSelectByIdAsync(otpSession.OrderId);

            return await this.orderService.AcceptHolderEmailValidationAsync(order, request.State);
        }

        [AllowAnonymous]
        [HttpPost("public/pre-validation/status")]
        public async Task<PreValidationStatusResponse> GetPreValidationStatus(PreValidationStatusRequest request)
        {
            // The plain OTP session, not the success session, supplies the order id and the
            // Purpose passed to the service.
            OtpSession otpSession = this.apiSessionProvider.ValidateAndGetOtpSession(request.State);

            Order order = await orderRepository.RequiredSelectByIdAsync(otpSession.OrderId);

            return await this.orderService.GetPreValidationStatusAsync(order, otpSession.Purpose);
        }

        [AllowAnonymous]
        [HttpPost("public/holder/liveness/photo")]
        public async Task<SubmitPhotoResponse> SubmitPublicHolderLivenessPhoto(PublicSubmitPreValidationLivenessPhotoRequest request)
        {
            // Liveness session from the state gives both the order id and the liveness session id.
            PreValidationLiveness3dSession session = this.apiSessionProvider.ValidateAndGetPreValidationLiveness3dSession(request.State);

            Order order = await orderRepository.RequiredSelectByIdAsync(session.OrderId);

            return await orderService.SubmitPreValidationLivenessPhotoAsync(order, session.LivenessSessionId, request);
        }

        [AllowAnonymous]
        [HttpPost("public/holder/photo")]
        public async Task<SubmitPhotoResponse> UpdatePublicHolderPhoto(PublicUploadHolderPhotoRequest request)
        {
            OtpSuccessSession otpSession = this.apiSessionProvider.ValidateAndGetOtpSuccessSession(request.State);

            // OTP success session gives the order for the pre-validation photo.
            Order order = await orderRepository.RequiredSelectByIdAsync(otpSession.OrderId);

            return await orderService.UpdateHolderPhotoFromPreValidationAsync(order, request);
        }

        [AllowAnonymous]
        [HttpPost("public/holder/photo/upload")]
        [DisableFormValueModelBinding]
        public async Task<IActionResult> UploadPublicHolderPhoto([FromQuery] string state, string ticket = null)
        {
            // Form binding is disabled; the state comes from the query because the body is the
            // upload stream.
            OtpSuccessSession otpSession = this.apiSessionProvider.ValidateAndGetOtpSuccessSession(state);

            Order order = await orderRepository.RequiredSelectByIdAsync(otpSession.OrderId);

            // The step check runs before uploadService reads any bytes.
            orderService.EnsureValidPreValidationPhotoStep(order, state);

            // The file is tagged with the order id instead of a token subject.
            FileModel file = await uploadService.UploadAsync(Request, ticket, order.Id.ToString());

            return Ok(file);
        }

        [AllowAnonymous]
        [HttpPost("public/holder/photo/upload/segmented-upload-ticket")]
        public async Task<IActionResult> StartUploadPublicHolderPhotoSegment([FromQuery] string state)
        {
            OtpSuccessSession otpSession = this.apiSessionProvider.ValidateAndGetOtpSuccessSession(state);

            Order order = await orderRepository.RequiredSelectByIdAsync(otpSession.OrderId);

            // The same step check guards the start of a segmented photo upload.
            orderService.EnsureValidPreValidationPhotoStep(order, state);

            string ticket = await uploadService.StartSegmentedUploadAsync();

            return new JsonResult(ticket);
        }

        [AllowAnonymous]
        [HttpPost("public/holder/document/upload")]
        [DisableFormValueModelBinding]
        public async Task<IActionResult> UploadPublicHolderDocument([FromQuery] string state, string ticket = null)
        {
            OtpSuccessSession otpSession = this.apiSessionProvider.ValidateAndGetOtpSuccessSession(state);

            Order order = await orderRepository.RequiredSelectByIdAsync(otpSession.OrderId);

            // Document uploads use the document step check, not the photo one.
            orderService.EnsureValidPreValidationDocumentStep(order, state);

            FileModel file = await uploadService.UploadAsync(Request, ticket, order.Id.ToString());

            return Ok(file);
        }

        [AllowAnonymous]
        [HttpPost("public/holder/document/upload/segmented-upload-ticket")]
        public async Task<IActionResult> StartUploadPublicHolderDocumentSegment([FromQuery] string state)
        {
            OtpSuccessSession otpSession = this.apiSessionProvider.ValidateAndGetOtpSuccessSession(state);

            Order order = await orderRepository.RequiredSelectByIdAsync(otpSession.OrderId);

            // Segmented document uploads are guarded by the same document step check.
            orderService.EnsureValidPreValidationDocumentStep(order, state);

            string ticket = await uploadService.StartSegmentedUploadAsync();

            return new JsonResult(ticket);
        }

        [AllowAnonymous]
        [HttpPost("public/holder/document/validation")]
        public async Task<List<UploadInspectionResultModel>> InspectPublicHolderDocument([FromQuery] string state, List<UploadInspectionModel> uploads)
        {
            OtpSuccessSession otpSession = this.apiSessionProvider.ValidateAndGetOtpSuccessSession(state);

            Order order = await orderRepository.RequiredSelectByIdAsync(otpSession.OrderId);

            // After the step check, the uploads are inspected the same way as for issuers.
            orderService.EnsureValidPreValidationDocumentStep(order, state);

            return inspectUploads(uploads);
        }

        #endregion AnonymousApi
    }
}
