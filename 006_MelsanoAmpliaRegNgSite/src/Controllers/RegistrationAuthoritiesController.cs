/*
 * Serves the HTTP endpoints for registration authorities and their registration agents: listing,
 * creating, updating and acting on authorities, and managing agents' data, enrollment, biometrics
 * and certificates. Most actions first load the target entity through a repository and then call
 * authService.RequirePermissionAsync with that entity. Only after that do they hand the work to a
 * service, so the check always runs before any change. Where no entity exists yet, the check
 * targets a SubscriptionSpecifier built from the certification authority id, or a
 * RequirePermission attribute is used. Some agent actions also require a second permission on the
 * parent certification authority.
 */
using System;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorities.RegistrationAuthorities;
using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Melsano.AmpliaRegNg.Site.Classes;

namespace Melsano.AmpliaRegNg.Site.Controllers
{
    [ApiController]
    [Route("api/registration-authorities")]
    public class RegistrationAuthoritiesController : BusinessController
    {
        private readonly BusinessService businessService;
        private readonly RegistrationAuthorityService registrationAuthorityService;
        private readonly RegistrationAuthorityRepository registrationAuthorityRepository;
        private readonly ModelConverter mc;
        private readonly SubscriptionService subscriptionService;
        private readonly AuthorityService authorityService;
        private readonly RegistrationAgentRepository registrationAgentRepository;
        private readonly RegistrationAgentService registrationAgentService;
        private readonly CertificationAuthorityRepository certificationAuthorityRepository;
        private readonly IAuthorizationService authService;

        /// <summary>
        /// The business service is given to the base controller and also kept in a field, so that
        /// UserAgent() can be read directly.
        /// </summary>
        public RegistrationAuthoritiesController(
            BusinessService businessService,
            RegistrationAuthorityService registrationAuthorityService,
            RegistrationAuthorityRepository registrationAuthorityRepository,
            ModelConverter mc,
            SubscriptionService subscriptionService,
            AuthorityService authorityService,
            RegistrationAgentRepository registrationAgentRepository,
            RegistrationAgentService registrationAgentService,
            CertificationAuthorityRepository certificationAuthorityRepository,
            IAuthorizationService authService) : base(businessService)
        {
            this.businessService = businessService;
            this.registrationAuthorityService = registrationAuthorityService;
            this.registrationAuthorityRepository = registrationAuthorityRepository;
            this.mc = mc;
            this.subscriptionService = subscriptionService;
            this.authorityService = authorityService;
            this.registrationAgentRepository = registrationAgentRepository;
            this.registrationAgentService = registrationAgentService;
            this.certificationAuthorityRepository = certificationAuthorityRepository;
            this.authService = authService;
        }

        /// <summary>
        /// Retorna as AR da AC informada
        /// </summary>
        /// <remarks>
        /// Permissões: ListRA
        /// </remarks>
        [HttpGet]
        public async Task<PaginatedSearchResponse<RegistrationAuthoritySummary>> List([FromQuery] RegistrationAuthoritySearchParams searchParams)
        {
            // The authority list has no entity to check against, so the permission is checked on a
            // SubscriptionSpecifier built from the certification authority id in the query.
            await authService.RequirePermissionAsync(User,
                new SubscriptionSpecifier(searchParams.CertificationAuthorityId),
                Permissions.ListRA);

            return await registrationAuthorityRepository.SelectPaginatedAsync(searchParams);
        }

        /// <summary>
        /// Cria o AR que a AA está usando
        /// </summary>
        /// <remarks>
        /// Permissões: AddRA
        /// </remarks>
        [HttpPost]
        public async Task<AuthorityBaseResponse> Create(RegistrationAuthorityCreateRequest request)
        {
            // The new authority does not exist yet, so AddRA is checked on the certification
            // authority it will belong to, taken from the request.
            await authService.RequirePermissionAsync(User,
                new SubscriptionSpecifier(request.CertificationAuthorityId),
                Permissions.AddRA);

            return await registrationAuthorityService.CreateAsync(request, businessService.UserAgent());
        }

        /// <summary>
        /// Atualiza a AR 
        /// </summary>
        /// <remarks>
        /// Permissões: AddRA
        /// </remarks>
        [HttpPut("{id}")]
        public async Task<AuthorityBaseResponse> Update(Guid id, RegistrationAuthorityBaseRequest request)
        {
            // The authority is loaded before the check so that AddRA is evaluated against this
            // authority rather than against a request field.
            var registrationAuthority = await registrationAuthorityRepository.SelectRequiredByIdAsync(id);

            await authService.RequirePermissionAsync(User,
                registrationAuthority,
                Permissions.AddRA);

            return await registrationAuthorityService.UpdateAsync(registrationAuthority, request, businessService.UserAgent());
        }

        /// <summary>
        /// Define as configurações de auditoria para RS
        /// </summary>
        /// <remarks>
        /// Permissões: AddRA
        /// </remarks>
        [HttpPost("{id}/auditing")]
        public async Task UpdateDeviceAuditing(Guid id, UpdateDeviceAuditingRequest request)
        {
            var registrationAuthority = await registrationAuthorityRepository.SelectRequiredByIdAsync(id);

            await authService.RequirePermissionAsync(User,
                registrationAuthority,
                Permissions.AddRA);

            await authorityService.UpdateDeviceAuditingAsync(registrationAuthority, request);
        }

        /// <summary>
        /// Retorna as informações da AR
        /// </summary>
        /// <remarks>
        /// Permissões: ListRA
        /// </remarks>
        [HttpGet("{id}")]
        public async Task<RegistrationAuthorityModel> Get(Guid id)
        {
            var registrationAuthority = await registrationAuthorityRepository.SelectRequiredByIdAsync(id);

            await authService.RequirePermissionAsync(User, registrationAuthority, Permissions.ListRA);

            // The coordinator access data is fetched separately and combined with the authority by
            // ModelConverter into the returned model.
            var coordinatorAccess = await authorityService.SelectCoordinatorAccessAsync(registrationAuthority);

            return mc.ToModel(registrationAuthority, coordinatorAccess);
        }

        /// <summary>
        /// Executa uma ação na AR
        /// </summary>
        /// <remarks>
        /// Permissões: AddRA
        /// </remarks>
        [HttpPost("{id}/action")]
        public async Task CreateAction(Guid id, SubscriptionActionRequest request)
        {
            // This action uses SelectSimpleByIdAsync, unlike the update and get actions, which use
            // SelectRequiredByIdAsync.
            var registrationAuthority = await registrationAuthorityRepository.SelectSimpleByIdAsync(id);

            await authService.RequirePermissionAsync(User, registrationAuthority, Permissions.AddRA);

            await subscriptionService.CreateActionAsync(registrationAuthority, request, businessService.UserAgent());
        }

        /// <summary>
        /// Access is governed by the access-ticket attribute. The authority id and logo id are
        /// passed straight to the service with the logo folder name, and no permission check is
        /// made here.
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet("{id}/logo/{logoId}")]
        public async Task<FileStreamResult> GetLogo(Guid id, Guid logoId, [FromQuery] bool preview = true)
        {
            var (logo, fileName, mimeType) = await authorityService.GetLogoAsync(id, logoId, BlobStorageFolders.RegistationAuthorityLogos);

            // Calling File without a download name sends no attachment Content-Disposition, so a
            // browser can show the image inline. With preview=false, the file name is added and
            // the logo is offered as a download.
            if (preview)
            {
                return File(logo, mimeType);
            }

            return File(logo, mimeType, fileName);
        }


        /// <summary>
        /// Retorna os agentes de cadastro vinculados a autoridade de registro informada
        /// </summary>
        /// <remarks>
        /// Permissões: ListRAGA
        /// </remarks>
        [HttpGet("registration-agents")]
        [RequirePermission(Permissions.ListRAGA)]
        public async Task<PaginatedSearchResponse<RegistrationAgentInfo>> ListRegistrationAgents(
            [FromQuery] RegistrationAgentSearchParams searchParams)
        {
            // The authority comes from the request, not from the route, so the list is scoped to
            // whatever authority the request resolves to.
            var authority = await BusinessService.GetAuthorityFromRequestAsync();

            return await registrationAgentRepository.SelectPaginatedAsync(searchParams, authority);
        }

        /// <summary>
        /// Cria o agente de cadastro
        /// </summary>
        /// <remarks>
        /// Permissões: AddRAGA na AR; se houver configuração de confirmação (FraudPrevention ou AllowCertificationAuthorityConfirmation), também AddRAGA na AC
        /// </remarks>
        [HttpPost("{id}/registration-agents")]
        public async Task<CreateRegistrationAgentResponse> CreateRegistrationAgent(Guid id, CreateRegistrationAgentRequest request)
        {
            // The authority is loaded with SelectSimpleByIdAsync, and its
            // ParentSubscriptionSpecifier is used below to target the parent certification
            // authority.
            var ar = await registrationAuthorityRepository.SelectSimpleByIdAsync(id);

            await authService.RequirePermissionAsync(User, ar, Permissions.AddRAGA);

            // Either confirmation flag pulls the parent certification authority into the process,
            // so AddRAGA is required there as well as on the registration authority. For example,
            // FraudPrevention=true with AllowCertificationAuthorityConfirmation=false still
            // triggers both checks.
            if (request.AllowCertificationAuthorityConfirmation || request.FraudPrevention)
            {
                await authService.RequirePermissionAsync(User, ar.ParentSubscriptionSpecifier, Permissions.AddRAGA);
            }

            return await registrationAgentService.CreateRegistrationAgentAsync(ar, request);
        }

        /// <summary>
        /// Atualiza as informações do agente de cadastro
        /// </summary>
        /// <remarks>
        /// Permissões: AddRAGA no agente; se houver configuração de confirmação (FraudPrevention ou AllowCertificationAuthorityConfirmation), também AddRAGA na AC
        /// </remarks>
        [HttpPost("registration-agents/{id}")]
        public async Task UpdateRegistrationAgent(UpdateRegistrationAgentRequest request, Guid id)
        {
            // The agent is loaded with SelectActiveByIdAsync, and its RegistrationAuthority is
            // navigated below to reach the parent certification authority.
            var registrationAgent = await registrationAgentRepository.SelectActiveByIdAsync(id);

            await authService.RequirePermissionAsync(User, registrationAgent, Permissions.AddRAGA);

            // The same rule as on creation applies: a confirmation flag adds an AddRAGA check on
            // the agent's parent certification authority.
            if (request.AllowCertificationAuthorityConfirmation || request.FraudPrevention)
            {
                await authService.RequirePermissionAsync(User, registrationAgent.RegistrationAuthority.ParentSubscriptionSpecifier, Permissions.AddRAGA);
            }

            await registrationAgentService.UpdateRegistrationAgentAsync(registrationAgent, request);
        }

        /// <summary>
        /// Retorna as informações do agente de cadastro
        /// </summary>
        /// <remarks>
        /// Permissões: ListRAGA
        /// </remarks>
        [HttpGet("registration-agents/{id}")]
        public async Task<RegistrationAgentModel> GetRegistrationAgent(Guid id)
        {
            // The agent is loaded with SelectByIdAsync, unlike the mutating agent actions that use
            // SelectActiveByIdAsync.
            var registrationAgent = await registrationAgentRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, registrationAgent, Permissions.ListRAGA);

            return mc.ToModel(registrationAgent);
        }

        /// <summary>
        /// Executa uma ação no agente de cadastro
        /// </summary>
        /// <remarks>
        /// Permissões: AddRAGA no agente para editar; AddRAGA na AC para as demais ações
        /// </remarks>
        [HttpPost("registration-agents/{id}/action")]
        public async Task<CreateRegistrationAgentActionResponse> CreateRegistrationAgentAction(Guid id, RegistrationAgentActionRequest request)
        {
            var registrationAgent = await registrationAgentRepository.SelectActiveByIdAsync(id);

            // Only Edit is authorized against the agent itself. Every other action type needs
            // AddRAGA on the parent certification authority instead, so the permission held on the
            // agent alone is not enough for them.
            if (request.Type == RegistrationAgentActionTypes.Edit)
            {
                await authService.RequirePermissionAsync(User, registrationAgent, Permissions.AddRAGA);
            }
            else
            {
                await authService.RequirePermissionAsync(User, registrationAgent.RegistrationAuthority.ParentSubscriptionSpecifier, Permissions.AddRAGA);
            }

            return await registrationAgentService.CreateRegistrationAgentActionAsync(registrationAgent, request);
        }

        /// <summary>
        /// Aprova o cadastro do usuario do Agente de Cadastro
        /// </summary>
        /// <remarks>
        /// Permissões: EnrollRAGA
        /// </remarks>
        [HttpPost("registration-agents/{id}/approve-enrollment")]
        public async Task ApproveRegistrationAgentEnrollment(Guid id, RegistrationAgentApproveEnrollmentRequest request)
        {
            // Approving enrollment works on an agent loaded with SelectActiveByIdAsync, and the
            // deletion counterpart below uses SelectByIdAsync.
            var registrationAgent = await registrationAgentRepository.SelectActiveByIdAsync(id);

            await authService.RequirePermissionAsync(User, registrationAgent, Permissions.EnrollRAGA);

            await registrationAgentService.ApproveRegistrationAgentEnrollmentAsync(registrationAgent, request);
        }

        /// <summary>
        /// Remove os dados do cadastro do usuario do Agente de Cadastro
        /// </summary>
        /// <remarks>
        /// Permissões: EnrollRAGA
        /// </remarks>
        [HttpPost("registration-agents/{id}/delete-enrollment")]
        public async Task DeleteRegistrationAgentEnrollment(Guid id, RegistrationAgentDeleteEnrollmentRequest request)
        {
            // The agent is loaded with SelectByIdAsync, unlike approve-enrollment, and EnrollRAGA
            // is then checked against it before the enrollment data is removed.
            var registrationAgent = await registrationAgentRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, registrationAgent, Permissions.EnrollRAGA);

            await registrationAgentService.DeleteRegistrationAgentEnrollmentAsync(registrationAgent, request);
        }

        /// <summary>
        /// Retorna os dados biométricos do cadastro do usuario do Agente de Cadastro
        /// </summary>
        /// <remarks>
        /// Permissões: ListRAGA
        /// </remarks>
        [HttpGet("registration-agents/{id}/biometrics")]
        public async Task<EnrollRegistrationAgentRequest> GetBiometricsData(Guid id)
        {
            // Biometric data is returned in the shape of an EnrollRegistrationAgentRequest, after
            // ListRAGA has been checked against the agent.
            var registrationAgent = await registrationAgentRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, registrationAgent, Permissions.ListRAGA);

            return await registrationAgentService.GetBiometricsDataAsync(registrationAgent);

        }

        /// <summary>
        /// Aprova a emissão do certificado de um agente de cadastro
        /// </summary>
        /// <remarks>
        /// Permissões: ApproveRAGACert
        /// </remarks>
        [HttpPost("registration-agents/{id}/approve-certificate")]
        public async Task ApproveRegistrationAgentCertificate(Guid id, RegistrationAgentApproveCertificateRequest request)
        {
            // Both certificate approval and deletion require ApproveRAGACert on an agent loaded
            // with SelectActiveByIdAsync.
            var registrationAgent = await registrationAgentRepository.SelectActiveByIdAsync(id);

            await authService.RequirePermissionAsync(User, registrationAgent, Permissions.ApproveRAGACert);

            await registrationAgentService.ApproveRegistrationAgentCertificateAsync(registrationAgent, request);
        }

        /// <summary>
        /// Remove o certificado do Agente de Cadastro
        /// </summary>
        /// <remarks>
        /// Permissões: ApproveRAGACert
        /// </remarks>
        [HttpPost("registration-agents/{id}/delete-certificate")]
        public async Task DeleteRegistrationAgentCertificate(Guid id, RegistrationAgentDeleteCertificateRequest request)
        {
            var registrationAgent = await registrationAgentRepository.SelectActiveByIdAsync(id);

            await authService.RequirePermissionAsync(User, registrationAgent, Permissions.ApproveRAGACert);

            await registrationAgentService.DeleteRegistrationAgentCertificateAsync(registrationAgent, request);
        }

        /// <summary>
        /// Atualiza o certificado do agente de cadastro
        /// </summary>
        /// <remarks>
        /// Permissões: GetCertificateRAGA
        /// </remarks>
        [HttpPost("registration-agents/{id}/certificate")]
        public async Task<UpdateRegistrationAgentCertificateResponse> UploadRegistrationAgentCertificate(Guid id, UpdateRegistrationAgentCertificateRequest request)
        {
            // Uploading a certificate is gated by GetCertificateRAGA on the agent, not by
            // ApproveRAGACert, and the service's response is returned to the caller.
            var registrationAgent = await registrationAgentRepository.SelectActiveByIdAsync(id);

            await authService.RequirePermissionAsync(User, registrationAgent, Permissions.GetCertificateRAGA);

            return await registrationAgentService.UpdateCertificateAsync(registrationAgent, request);
        }

        /// <summary>
        /// Retorna o certificado do Agente de Cadastro
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet("registration-agents/{id}/certificate")]
        public async Task<IActionResult> GetCertificateFile(Guid id)
        {
            // Only the access-ticket attribute governs this download. The agent is loaded with
            // SelectByIdAsync and passed directly to the service, with no permission call in
            // between.
            var registrationAgent = await registrationAgentRepository.SelectByIdAsync(id);
            var (certificate, fileName, contentType) = await registrationAgentService.GetCertificateFileAsync(registrationAgent);

            // Passing the file name sets an attachment Content-Disposition, so clients receive the
            // certificate as a download.
            return File(certificate, contentType, fileName);
        }

        /// <summary>
        /// Retorna os dados de agentes de cadastro vinculados a autoridade de registro informada no formato CSV
        /// </summary>
        /// <remarks>
        /// Permissões: ListRAGA
        /// </remarks>
        [RequirePermission(Permissions.ListRAGA)]
        [HttpGet("registration-agents/csv-location")]
        public async Task<string> ExportRegistrationAgentsReport([FromQuery] RegistrationAgentSearchParams searchParams)
        {
            // The export uses the same request-derived authority as ListRegistrationAgents. The
            // agents are selected by the query parameters, and the action returns the string the
            // service produces from them.
            var authority = await BusinessService.GetAuthorityFromRequestAsync();

            var registrationAgents = await registrationAgentRepository.SelectByParamsAsync(searchParams, authority);
            return await registrationAgentService.ExportRegistrationAgentsReportAsync(registrationAgents);
        }
    }
}
