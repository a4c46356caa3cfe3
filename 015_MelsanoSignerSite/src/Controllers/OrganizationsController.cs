/*
 * Serves the organization endpoints under api/organizations: reading and resetting settings,
 * managing members and webhooks, deleting and restoring documents, payment methods and signature
 * images. Most actions follow the same order. They load the subscription from
 * subscriptionRepository, call authService.RequirePermissionAsync against it or against the root
 * specifier, and only then hand the work to a service or repository, mapping entities through mc.
 * The routes that take no id resolve the organization from
 * businessService.ApplicationSubscriptionId() and forward to the id-based overload, so both paths
 * share one permission check. Payment routes first call
 * paymentService.EnsureBillingAndPaymentsEnabled, then let subscriptionService resolve a missing
 * id for the personal/ variants.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Applications = Melsano.Signer.Api.Applications;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.SignatureImage;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// With ApiController, complex parameters that carry no binding attribute, such as
/// DocumentRestoreRequest, UpdateOrganizationSettingsRequest and OrganizationDeleteRequest, are
/// read from the request body. Route values like {id} bind to the Guid parameters of the same name.
/// </summary>
[ApiController]
[Route("api/organizations")]
public class OrganizationsController : BusinessController
{
    #region Dependency Injection
    /// <summary>
    /// This field is kept next to the base-class copy passed through base(businessService); the
    /// actions call it for ApplicationSubscriptionId and UserAgentIfAny.
    /// </summary>
    private readonly BusinessService businessService;
    private readonly SubscriptionRepository subscriptionRepository;
    private readonly SubscriptionAccessRepository subscriptionAccessRepository;
    private readonly SubscriptionService subscriptionService;
    private readonly SubscriptionAccessService subscriptionAccessService;
    private readonly IAuthorizationService authService;
    private readonly WebhookService webhookService;
    private readonly PaymentService paymentService;
    private readonly GatewayCustomerRepository gatewayCustomerRepository;
    private readonly GatewayCustomerService gatewayCustomerService;
    private readonly SignatureImageService signatureImageService;
    private readonly RoleAuthorizationService roleAuthorizationService;
    /// <summary>
    /// Converts entities to API models. Some overloads take extra arguments, such as the current
    /// User, a name-changed flag or a set-as-default flag, that change the resulting model.
    /// </summary>
    private readonly ModelConverter mc;
    /// <summary>
    /// Read for EnableSubmittedByFilter, which gates both document-creator listings, and for
    /// DisableOrganizationRenameByNonInstanceAdmin, which picks the permission scope for renaming.
    /// </summary>
    private readonly AppGeneralConfig appGeneralConfig;
    /// <summary>
    /// IsOpen decides whether creating or deleting an organization also requires the root
    /// EditSysAdminOptions permission.
    /// </summary>
    private readonly AccessControlConfig accessControlConfig;
    /// <summary>
    /// Organization.DisableSettingsByNonInstanceAdmin picks whether timestamper changes are
    /// authorized at the root or at the organization itself.
    /// </summary>
    private readonly TimestamperConfig timestamperConfig;
    private readonly DocumentRepository documentRepository;
    private readonly DocumentBatchService documentBatchService;
    /// <summary>
    /// Used through Assert, which takes a condition and an error code, to refuse a request when a
    /// feature flag is off.
    /// </summary>
    private readonly ExceptionBuilder exception;

    /// <summary>
    /// All dependencies come from dependency injection. The three options parameters are unwrapped
    /// to their Value objects here, so the actions read plain config objects.
    /// </summary>
    public OrganizationsController(
        BusinessService businessService,
        SubscriptionRepository subscriptionRepository,
        SubscriptionAccessRepository subscriptionAccessRepository,
        SubscriptionService subscriptionService,
        SubscriptionAccessService subscriptionAccessService,
        ModelConverter mc,
        IAuthorizationService authService,
        IOptions<AppGeneralConfig> appGeneralConfig,
        WebhookService webhookService,
        PaymentService paymentService,
        GatewayCustomerRepository gatewayCustomerRepository,
        GatewayCustomerService gatewayCustomerService,
        SignatureImageService signatureImageService,
        IOptions<AccessControlConfig> accessControlConfig,
        RoleAuthorizationService roleAuthorizationService,
        IOptions<TimestamperConfig> timestamperConfig,
        DocumentRepository documentRepository,
        DocumentBatchService documentBatchService,
        ExceptionBuilder exception) : base(businessService)
    {
        this.businessService = businessService;
        this.subscriptionRepository = subscriptionRepository;
        this.subscriptionAccessRepository = subscriptionAccessRepository;
        this.subscriptionService = subscriptionService;
        this.subscriptionAccessService = subscriptionAccessService;
        this.authService = authService;
        this.webhookService = webhookService;
        this.paymentService = paymentService;
        this.gatewayCustomerRepository = gatewayCustomerRepository;
        this.gatewayCustomerService = gatewayCustomerService;
        this.signatureImageService = signatureImageService;
        this.roleAuthorizationService = roleAuthorizationService;
        this.mc = mc;
        // IOptions<T>.Value is read once per controller instance; every action in the same request
        // sees the same config snapshot.
        this.appGeneralConfig = appGeneralConfig.Value;
        this.accessControlConfig = accessControlConfig.Value;
        this.timestamperConfig = timestamperConfig.Value;
        this.documentRepository = documentRepository;
        this.documentBatchService = documentBatchService;
        this.exception = exception;
    }

    #endregion

    #region Rota GET {id} - consultar uma organização


    /// <summary>
    /// Obtém uma organização através do Id
    /// </summary>
    /// <param name="id">Id da organização</param>
    /// <returns>Organização</returns>
    [HttpGet("{id}")]
    public async Task<OrganizationInfoModel> Get(Guid id)
    {
        // The entity is mapped straight to OrganizationInfoModel with ToOrganizationModel; no
        // permission call is made in this action.
        var org = await subscriptionRepository.SelectByIdAsync(id);

        var result = mc.ToOrganizationModel(org);

        return result;
    }

    #endregion

    #region Rota GET v3/organizations/{id}/details - consultar os detalhes da organização
    /// <summary>
    /// Retorna os detalhes da organização
    /// </summary>
    /// <remarks>
    /// # HATEOAS
    /// ## organization:details:get:permissions
    /// Recupera as permissões do usuário na organização. Utilizado para recarregar as permissões do usuário neste organização.
    /// </remarks>
    /// <param name="id">Id da organização</param>
    /// <returns>Detalhes da Organização</returns>
    [HttpGet("{id}/details")]
    public async Task<OrganizationDetailsModel> GetDetails(Guid id)
    {
        // Recupera a organização referente ao Id
        var sub = await subscriptionRepository.SelectSubscriptionByIdWithInvoicesOrNotAsync(id);
        // Loads the invoices-or-not variant of the subscription and requires
        // ViewSubscriptionDetails before any details query runs. The same entity instance is later
        // passed to FillModel and HasPaymentDebtAsync.
        await authService.RequirePermissionAsync(User, sub, Permissions.ViewSubscriptionDetails);

        // Evaluated synchronously from the user's roles on this subscription. The flag is handed
        // to the details query so that users allowed to overwrite documents and signers can get a
        // different details result.
        var isDocOperator = roleAuthorizationService.HasPermission(User, Permissions.OverwriteDocumentsAndSigners, sub);
        // The details model comes from a second repository query by id. FillModel then completes
        // it from the already loaded entity and the current User, so both reads must refer to the
        // same organization.
        var result = await subscriptionRepository.SelectDetailsByIdAsync(id, User, isDocOperator);
        mc.FillModel(sub, result, User);

        // The Permissions block filled for this user decides whether webhook data is exposed.
        // Users without ManageIntegrations get the model with Webhooks left as the details query
        // and FillModel produced it.
        if (result.Permissions.ManageIntegrations)
        {
            result.Webhooks = await webhookService.GetWebhookModelsAsync(sub);
        }

        // The payment-debt flag is computed on every call, whatever the user's permissions inside
        // the organization.
        result.HasPaymentDebt = await subscriptionService.HasPaymentDebtAsync(sub);
        return result;
    }

    #endregion

    #region Rota GET v2/organizations/{id}/deleted-documents - Lista os documentos excluídos de uma organização paginado
    /// <summary>
    /// Lista os documentos excluídos de uma organização paginado
    /// </summary>
    /// <param name="id">Id da organização</param>
    /// <param name="searchParams">Parâmetro de busca</param>
    /// <returns>Lista os documentos excluídos de uma organização paginado</returns>
    [HttpGet("{id}/deleted-documents")]
    public async Task<PaginatedSearchResponse<OrganizationDocumentListModel>> ListDeletedDocuments(Guid id, [FromQuery] OrganizationDocumentListParameters searchParams)
    {
        // Listing deleted documents is gated by DeleteDocuments rather than a view permission, the
        // same permission the restoration routes require.
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.DeleteDocuments);

        //Este get sempre será so documentos excluídos.
        searchParams.IsDeleted = true; 

        // The organization comes from the route id, not from searchParams. The remaining paging
        // and filter values are passed through as the client sent them.
        var result = await documentRepository.SelectPaginatedByOrganizationAsync(id, searchParams);

        return result;
    }
    #endregion

    #region Rota POST v2/organizations/{id}/documents/restorations - Cria solicitação de restauração de documentos em lote
    /// <summary>
    /// Solicitação de restauração de documentos excluídos
    /// </summary>
    /// <remarks>
    /// Essa rota recebe id da organização e Uma lista de identificadores inteiros de documentos pelo corpo da consulta e retorna a solicitação de restauração criada
    /// </remarks>
    /// <param name="id">Id da organização</param>
    /// <param name="request">Id da organização e Id dos documentos excluídos</param>
    /// <returns>Sucesso quando Valida que o usuário pode restaurar documentos que estão listados na solicitacão e criará a solicitação de restauração</returns>
    [HttpPost("{id}/documents/restorations")]
    public async Task<DocumentBatchModel> CreateDocumentRestorationBatch(Guid id, DocumentRestoreRequest request)
    {
        // Loading the subscription first also supplies sub.Id, which is what the batch service
        // receives instead of the raw route id.
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.DeleteDocuments);
        // Creates a batch of restoration type Simple for the document ids in the body. The
        // service's batch entity is converted by mc.ToModel before it is returned.
        var model = await documentBatchService.CreateRestorationBatchAsync(request.Ids, DocumentRestorationTypes.Simple, false, sub.Id);

        return mc.ToModel(model);
    }
    #endregion

    #region Rota POST v2/organizations/{id}/documents/ongoing-restorations - Listagem de Document Batch de Restauração que estão em andamento e possui documento com o id informado na solicitacão
    /// <summary>
    /// Listagem de document batch de Restorations que estão em andamento e possui documento com o id informado na solicitacão
    /// </summary>
    /// <remarks>
    /// Essa rota recebe id da organização e Uma lista de identificadores inteiros de documentos pelo corpo da consulta e retorna Uma lista de documentos e batches que estão em andamento com seus respectivos documentos que estão na solicitação.
    ///</remarks>
    /// <param name="id">Id da organização</param>
    /// <param name="request">Itendificadores dos documentos e o token do documentbatch examinado</param>
    /// <returns>Lista de documentos e batches que estão em andamento com seus respectivos documentos que estão na solicitação.</returns>
    [HttpPost("{id}/documents/ongoing-restorations")]
    public async Task<List<BatchDocumentsModel>> ListOngoingDocumentRestorations(Guid id, BatchOnGoingDocumentsRequest request)
    {
        // Uses the same DeleteDocuments gate as the restoration request, so any caller who may
        // start a restoration can also see which restorations are still running.
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.DeleteDocuments);
        // SubscriptionScope.Of(sub.Id) limits the lookup to this organization's batches. Only
        // batches that contain at least one of request.DocumentIds are returned, and the service
        // result is returned without further mapping.
        var ongoingRestoration = await documentBatchService.GetOngoingRestorationsAsync(SubscriptionScope.Of(sub.Id), request.DocumentIds);

        return ongoingRestoration;
    }
    #endregion

    #region Rota GET {id}/applications - Obtém uma lista de todas as aplicações da organização id
    /// <summary>
    /// Obtém uma lista de todas as aplicações da organização id.
    /// </summary>
    /// <param name="id">Id da organização</param>
    /// <returns>Todas as Applications da Organization que foi passada no Id</returns>
    [HttpGet("{id}/applications/autocomplete")]
    public async Task<List<Applications.ApplicationDisplayModel>> GetApplications([FromRoute] Guid id)
    {
        // Requires only ViewWithoutDetails, a lighter permission than the ViewSubscriptionDetails
        // used by the other listings, because the result only feeds an autocomplete.
        var org = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, org, Permissions.ViewWithoutDetails);
        var applications = await subscriptionRepository.GetSubscriptionApplicationsAutocompleteAsync(id);
        // ConvertAll builds a new list of the same length, mapping each application through
        // mc.ToDisplayModel; an empty list yields an empty list.
        return applications.ConvertAll(a => mc.ToDisplayModel(a));
    }
    #endregion

    #region Rota GET v2/organizations - Busca a lista paginada de Organizations que o usuario logado possui acesso
    /// <summary>
    ///  Lista as organizações de um usuário
    /// </summary>
    /// <param name="searchParams">Parâmetro de busca</param>
    /// <returns>Busca a lista de OrgAcces do usuario logado e retorna as Subscriptions das FlowOrgAccess</returns>
    [HttpGet]
    public async Task<PaginatedSearchResponse<OrganizationInfoModel>> List([FromQuery] PaginatedSearchParams searchParams)
    {
        // No organization id is involved. The result is bounded by the organizations that the
        // current user agent has access to.
        var user = BusinessService.UserAgent();

        // The access list is awaited as an argument, so the repository receives it already
        // resolved. It filters its paginated query to those organizations, applying the search
        // text and paging from searchParams.
        var result = await subscriptionRepository.SelectNoPersonalByUserAndQueryAsync(
            searchParams,
            await BusinessService.GetAgentSubscriptionsAsync(user)); // limita a consulta as organizações que usuário tem acesso

        return result;
    }
    #endregion
    #region Rota GET recent - Busca a lista paginada das Organizations que o usuario logado possui acesso e que já acessou
    /// <summary>
    ///  Lista as organizações de um usuário
    /// </summary>
    /// <param name="n">número máximo de organizações a serem retornadas, por padrão é 10</param>
    /// <returns>Busca a lista de OrgAcces do usuario logado que foram acessada e retorna as Subscriptions das FlowOrgAccess</returns>
    [HttpGet("recent")]
    public async Task<OrganizationRecentResponse> GetUserRecentOrganizations(int n = 10)
    {
        // n defaults to 10 when the query string leaves it out and is forwarded to the repository
        // unchanged.
        var user = BusinessService.UserAgent();
        var organizations = await BusinessService.GetAgentSubscriptionsAsync(user);
        // The recent list is restricted twice: by the user id, for what this user has opened, and
        // by the access list, for what they may still see.
        return await subscriptionRepository.SelectRecentByUserAsync(user.Id, organizations, n);
    }
    #endregion

    #region Rota GET {id}/users - Listar paginado os usuários a uma organização que o usuario logado pertence
    /// <summary>
    /// Listar paginado os usuários a uma organização
    /// </summary>
    /// <param name="id">Id da Organization</param>
    /// <param name="searchParams">Parâmetro da busca</param>
    /// <returns>Todos os Users de uma Organization</returns>
    [HttpGet("{id}/users")]
    public async Task<PaginatedSearchResponse<OrganizationUserModel>> ListUsersPaginated(Guid id, [FromQuery] PaginatedSearchParams searchParams)
    {
        // Listing members needs ViewSubscriptionDetails on the organization; the paging parameters
        // then go unchanged to the access repository.
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.ViewSubscriptionDetails);

        var result = await subscriptionAccessRepository.SelectBySubscriptionIdPaginatedAsync(id, searchParams);

        return result;
    }
    #endregion

    #region  Rota GET {id}/document-creators - Lista os criadores de envelope de uma organização paginada
    /// <summary>
    /// Lista os criadores de envelope de uma organização paginada.
    /// </summary>
    /// <param name="searchParams">Parâmetros de busca contendo campos para paginação e ordenação.</param>
    /// <returns>Uma lista paginada dos criadores de envelopes incluídos na organização.</returns>
    [HttpGet("{id:guid}/document-creators")]
    public async Task<PaginatedSearchResponse<DocumentCreatorModel>> ListDocumentCreatorsPaginatedAsync(Guid id, [FromQuery] PaginatedSearchParams searchParams)
    {
        // The feature flag is checked before any database access, so a disabled instance refuses
        // with Validation_SubmittedByFilterIsDisabled even for organizations that do not exist.
        exception.Assert(appGeneralConfig.EnableSubmittedByFilter, ErrorCodes.Validation_SubmittedByFilterIsDisabled);

        // The per-organization variant requires ViewSubscriptionDetails, and the
        // cross-organization overload below applies the same permission to each access.
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.ViewSubscriptionDetails);

        return await subscriptionAccessRepository.SelectDocumentCreatorsPaginatedAsync(id, searchParams);
    }
    #endregion

    #region Rota GET document-creators - Lista os criadores de envelope das organizações que o usuário logado é membro.
    /// <summary>
    /// Lista os criadores de envelope de uma organização paginada.
    /// </summary>
    /// <param name="searchParams">Parâmetros de busca contendo campos para paginação e ordenação.</param>
    /// <returns>Uma lista paginada dos criadores de envelopes incluídos na organização.</returns>
    [HttpGet("document-creators")]
    public async Task<PaginatedSearchResponse<DocumentCreatorModel>> ListDocumentCreatorsPaginatedAsync([FromQuery] PaginatedSearchParams searchParams)
    {
        // Same feature gate as the per-organization route, again checked before anything is
        // loaded.
        exception.Assert(appGeneralConfig.EnableSubmittedByFilter, ErrorCodes.Validation_SubmittedByFilterIsDisabled);

        var user = BusinessService.UserAgent();

        // Keeps only the accesses whose roles grant ViewSubscriptionDetails. For example, a user
        // with three accesses where only one role set includes that permission ends up with a
        // single organization id. A user with none ends up with an empty list, which is still
        // passed to the query.
        var organizationIds = (await BusinessService.GetAgentSubscriptionsAsync(user))
            .Where(
                sa => roleAuthorizationService
                .GetPermissionsFromRoles(sa.Roles)
                .Contains(Permissions.ViewSubscriptionDetails))
            .Select(sa => sa.SubscriptionId)
            .ToList();

        // The list overload of the same repository method searches creators across all the
        // organizations kept above, using one set of paging parameters.
        return await subscriptionAccessRepository.SelectDocumentCreatorsPaginatedAsync(organizationIds, searchParams);
    }
    #endregion

    #region Rota GET users - Listar as Users de uma organização - [old version]
    /// <summary>
    /// Lista todos os usuários de uma organização
    /// </summary>
    /// <param name="searchParams">Parâmetro de busca</param>
    /// <returns>Todas as Users da Organization do organizationId passado</returns>
    [DocumentedApi]
    [HttpGet("users")]
    public Task<PaginatedSearchResponse<OrganizationUserModel>> ListUsersPaginated([FromQuery] PaginatedSearchParams searchParams)
    {
        // Legacy route without an id. The organization is the calling application's subscription,
        // and forwarding to the id overload keeps the ViewSubscriptionDetails check in one place.
        return ListUsersPaginated(businessService.ApplicationSubscriptionId(), searchParams);
    }
    #endregion

    #region Rota GET {id}/settings - Lista as configurações da organização informada
    /// <summary>
    /// Obtém as configurações da organização informada
    /// </summary>
    /// <param name="id">id da organização</param>
    /// <returns>As configurações da organização</returns>
    [HttpGet("{id}/settings")]
    public async Task<OrganizationSettingsModel> GetSettings(Guid id)
    {
        // Reading the full settings object requires UpdateSettings, stricter than the per-section
        // getters below, which only need ViewSubscriptionDetails.
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.UpdateSettings);

        // The service builds the whole settings model from the loaded entity; nothing is mapped in
        // the controller.
        var result = await subscriptionService.GetOrganizationSettingsAsync(sub);

        return result;
    }
    #endregion

    #region Rota GET {id}/settings/general - Lista ajustes gerais da organização informada
    /// <summary>
    /// Obtém os ajustes gerais da organização informada
    /// </summary>
    /// <param name="id">id da organização</param>
    /// <returns>Os ajustes gerais da organização</returns>
    [HttpGet("{id}/settings/general")]
    public async Task<OrganizationGeneralSettingsModel> GetGeneralSettings(Guid id)
    {
        // Each section getter repeats the load-then-authorize pair because each is a separate
        // route with its own id.
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.ViewSubscriptionDetails);

        // The service returns the stored general settings, which mc.ToModel converts to the API
        // shape.
        return mc.ToModel(await subscriptionService.GetOrganizationGeneralSettingsAsync(sub));
    }
    #endregion

    #region Rota GET {id}/settings/tags - Lista ajustes de tags da organização informada
    /// <summary>
    /// Obtém os ajustes de tags da organização informada
    /// </summary>
    /// <param name="id">id da organização</param>
    /// <returns>Os ajustes de tags da organização</returns>
    [HttpGet("{id}/settings/tags")]
    public async Task<OrganizationTagsSettingsModel> GetTagsSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.ViewSubscriptionDetails);

        // Same pattern as the general settings: the service reads the stored tag settings and mc
        // converts them.
        return mc.ToModel(await subscriptionService.GetOrganizationTagsSettingsAsync(sub));
    }
    #endregion

    #region Rota GET {id}/settings/require-folder - Lista ajustes do 'Exigir pasta' da organização informada
    /// <summary>
    /// Obtém os ajustes do 'Exigir pasta' da organização informada
    /// </summary>
    /// <param name="id">id da organização</param>
    /// <returns>O ajuste da organização</returns>
    [HttpGet("{id}/settings/require-folder")]
    public async Task<OrganizationRequireFolderSettingsModel> GetRequireFolderSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.ViewSubscriptionDetails);

        // Enabled comes from the service check rather than a single entity field, so whatever the
        // service combines to decide "require folder" is what the client sees.
        return new OrganizationRequireFolderSettingsModel()
        {
            Enabled = subscriptionService.CheckRequireFolderOnDocumentCreation(sub)
        };
    }
    #endregion

    #region Rota GET {id}/settings/signer-positioning - Lista ajustes de posicionamento do signatário da organização informada
    /// <summary>
    /// Obtém os ajustes de posicionamento do signatário da organização informada
    /// </summary>
    /// <param name="id">id da organização</param>
    /// <returns>Os ajustes de posicionamento do signatário da organização</returns>
    [HttpGet("{id}/settings/signer-positioning")]
    public async Task<OrganizationSignerPositioningSettingsModel> GetSignerPositioningSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.ViewSubscriptionDetails);

        // Both values are copied straight from entity fields without consulting a service.
        return new OrganizationSignerPositioningSettingsModel()
        {
            Enabled = sub.SignerPositioningEnabled,
            AutomaticPositioning = sub.AutomaticSignaturePositioning,
        };
    }
    #endregion

    #region Rota GET {id}/settings/electronic-signature - Lista ajustes de assinatura eletrônica da organização informada
    /// <summary>
    /// Obtém os ajustes de assinatura eletrônica da organização informada
    /// </summary>
    /// <param name="id">id da organização</param>
    /// <returns>Os ajustes de assinatura eletrônica da organização</returns>
    [HttpGet("{id}/settings/electronic-signature")]
    public async Task<OrganizationElectronicSignatureSettingsModel> GetElectronicSignatureSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.ViewSubscriptionDetails);

        // Reports electronic signature and custom authentication as two separate flags copied from
        // the entity.
        return new OrganizationElectronicSignatureSettingsModel()
        {
            Enabled = sub.ElectronicSignatureEnabled,
            CustomAuthenticationEnabled = sub.CustomAuthenticationEnabled
        };
    }
    #endregion

    #region Rota GET {id}/settings/datavalid - Lista ajustes de validação Datavalid da organização informada
    /// <summary>
    /// Obtém os ajustes de validação Datavalid da organização informada
    /// </summary>
    /// <param name="id">id da organização</param>
    /// <returns>Os ajustes de validação Datavalid da organização</returns>
    [HttpGet("{id}/settings/datavalid")]
    public async Task<OrganizationDatavalidSettingsModel> GetDatavalidSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.ViewSubscriptionDetails);

        // Only the Enabled flag is exposed, read directly from sub.DatavalidEnabled.
        return new OrganizationDatavalidSettingsModel()
        {
            Enabled = sub.DatavalidEnabled
        };
    }
    #endregion

    #region Rota GET {id}/settings/cloud-signature-session - Settings for cloud signature session
    /// <summary>
    /// Obtém os ajustes de sessão para assinaturas em nuvem da organização informada
    /// </summary>
    /// <param name="id">id da organização</param>
    /// <returns>Os ajustes de sessão para assinaturas em nuvem da organização</returns>
    [HttpGet("{id}/settings/cloud-signature-session")]
    public async Task<OrganizationCloudSignatureSessionSettingsModel> GetCloudSignatureSessionSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.ViewSubscriptionDetails);

        // Both values come from the service, so defaults the service applies to an organization
        // without its own session settings show up here.
        return new OrganizationCloudSignatureSessionSettingsModel()
        {
            Enabled = subscriptionService.CheckCloudSignatureSessionEnabled(sub),
            DurationMinutes = subscriptionService.GetCloudSignatureSessionDurationMinutes(sub),
        };
    }
    #endregion

    #region Rota PUT {id}/settings - Atualiza as configurações da organização informada
    /// <summary>
    /// Atualiza as configurações da organização.
    /// </summary>
    /// <param name="id">id da organização</param>
    /// <param name="request">configurações para atualizar</param>
    [HttpPut("{id}/settings")]
    public async Task UpdateSettings(Guid id, UpdateOrganizationSettingsRequest request)
    {
        // Every settings update first needs UpdateSettings on the organization; some sections
        // below add stricter checks on top.
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.UpdateSettings);

        // The extra check runs only when the request includes a Timestamper section and the
        // service sees its Enabled value as an explicit change for this subscription. A request
        // that omits the section, or one the service does not treat as an explicit change, skips
        // it.
        if (request.Timestamper is not null && subscriptionService.IsExplicitTimestamperChange(sub, request.Timestamper.Enabled))
        {
            // When DisableSettingsByNonInstanceAdmin is true, the timestamper change needs
            // UpdateSettings at the root. When it is false, the scope is this organization again,
            // which repeats the check already passed above.
            await authService.RequirePermissionAsync(User, timestamperConfig.Organization.DisableSettingsByNonInstanceAdmin ?
                SubscriptionSpecifier.Root : new SubscriptionSpecifier(sub.Id), Permissions.UpdateSettings);
        }

        // Changing the Datavalid flag needs root EditSysAdminOptions. For example, if
        // sub.DatavalidEnabled is false and the request sends true, the root check runs; sending
        // false again does not trigger it.
        if (request.Datavalid is not null && request.Datavalid.Enabled != sub.DatavalidEnabled)
        {
            await authService.RequirePermissionAsync(User, SubscriptionSpecifier.Root, Permissions.EditSysAdminOptions);
        }

        // The update is reached only after every permission call above has returned. The whole
        // request, including sections that need no extra check, goes to the service in one call.
        await subscriptionService.UpdateOrganizationSettingsAsync(sub, request);
    }
    #endregion

    #region Rota DELETE {id}/settings/mail - Retorna os ajustes de e-mail para o valor padrão
    /// <summary>
    /// Retorna os ajustes de e-mail para o valor padrão.
    /// </summary>
    /// <param name="id">id da organização</param>
    [HttpDelete("{id}/settings/mail")]
    public async Task DeleteMailSettings(Guid id)
    {
        // Settings resets follow one pattern: UpdateSettings on the organization, then removal of
        // the stored JSON entry under a fixed storage id.
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.UpdateSettings);
        // Deleting the JSON entry stored under MailSettingsJsonStorageId leaves the organization
        // without its own mail settings.
        await subscriptionService.DeleteJsonSettingAsync(sub, Constants.Settings.MailSettingsJsonStorageId);
    }
    #endregion

    #region Rota DELETE {id}/settings/printer-friendly - Retorna os ajustes de versão para impressão para o valor padrão
    /// <summary>
    /// Retorna os ajustes de versão para impressão para o valor padrão.
    /// </summary>
    /// <param name="id">id da organização</param>
    [HttpDelete("{id}/settings/printer-friendly")]
    public async Task DeletePrinterFriendlySettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.UpdateSettings);
        // Same reset through DeleteJsonSettingAsync, keyed by
        // PrinterFriendlySettingsJsonStorageId.
        await subscriptionService.DeleteJsonSettingAsync(sub, Constants.Settings.PrinterFriendlySettingsJsonStorageId);
    }
    #endregion

    #region Rota DELETE {id}/settings/reminder - Retorna os ajustes de lembrete para o valor padrão
    /// <summary>
    /// Retorna os ajustes de lembrete para o valor padrão.
    /// </summary>
    /// <param name="id">id da organização</param>
    [HttpDelete("{id}/settings/reminder")]
    public async Task DeleteReminderSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.UpdateSettings);
        // Same reset through DeleteJsonSettingAsync, keyed by ReminderSettingsJsonStorageId.
        await subscriptionService.DeleteJsonSettingAsync(sub, Constants.Settings.ReminderSettingsJsonStorageId);
    }
    #endregion

    #region Rota DELETE {id}/settings/signature-image - Retorna os ajustes de imagem de assinatura para o valor padrão
    /// <summary>
    /// Retorna os ajustes de imagem de assinatura para o valor padrão.
    /// </summary>
    /// <param name="id">id da organização</param>
    [HttpDelete("{id}/settings/signature-image")]
    public async Task DeleteSignatureImageSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.UpdateSettings);
        // Same reset through DeleteJsonSettingAsync, keyed by SignatureImageSettingsJsonStorageId.
        await subscriptionService.DeleteJsonSettingAsync(sub, Constants.Settings.SignatureImageSettingsJsonStorageId);
    }
    #endregion

    #region Rota DELETE {id}/settings/timestamper - Retorna os ajustes de carimbo do tempo para o valor padrão
    /// <summary>
    /// Retorna os ajustes de carimbo do tempo para o valor padrão.
    /// </summary>
    /// <param name="id">id da organização</param>
    [HttpDelete("{id}/settings/timestamper")]
    public async Task DeleteTimestamperSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        // The only permission call here uses the scope chosen by
        // DisableSettingsByNonInstanceAdmin. When that is true the caller needs root
        // UpdateSettings; when false they need it on this organization.
        await authService.RequirePermissionAsync(User, timestamperConfig.Organization.DisableSettingsByNonInstanceAdmin ? SubscriptionSpecifier.Root : new SubscriptionSpecifier(sub.Id), Permissions.UpdateSettings);
        // Unlike the JSON resets, the timestamper is reset through its typed update method with a
        // null value and the trailing true, the same pattern the other typed resets use.
        await subscriptionService.UpdateOrganizationTimestamperSettingsAsync(sub, null, true);
    }
    #endregion

    #region Rota DELETE {id}/settings/electronic-signature - Retorna os ajustes de assinatura eletrônica para o valor padrão
    /// <summary>
    /// Retorna os ajustes de assinatura eletrônica para o valor padrão.
    /// </summary>
    /// <param name="id">id da organização</param>
    [HttpDelete("{id}/settings/electronic-signature")]
    public async Task DeleteElectronicSignatureSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.UpdateSettings);
        // Electronic signature has two values, enabled and custom authentication, so the typed
        // reset passes two nulls before the true flag.
        await subscriptionService.UpdateOrganizationElectronicSignatureSettingsAsync(sub, null, null, true);
    }
    #endregion

    #region Rota DELETE {id}/settings/datavalid - Retorna os ajustes de validação Datavalid para o valor padrão
    /// <summary>
    /// Retorna os ajustes de validação Datavalid para o valor padrão.
    /// </summary>
    /// <param name="id">id da organização</param>
    [HttpDelete("{id}/settings/datavalid")]
    public async Task DeleteDatavalidSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        // Both checks must pass: UpdateSettings on the organization and then EditSysAdminOptions
        // at the root, matching the root check UpdateSettings applies when Datavalid changes.
        await authService.RequirePermissionAsync(User, sub, Permissions.UpdateSettings);

        await authService.RequirePermissionAsync(User, SubscriptionSpecifier.Root, Permissions.EditSysAdminOptions);
        // Resets through the typed Datavalid update with a null value and the true flag.
        await subscriptionService.UpdateOrganizationDatavalidSettingsAsync(sub, null, true);
    }
    #endregion

    #region Rota DELETE {id}/settings/general - Retorna os ajustes gerais para o valor padrão
    /// <summary>
    /// Retorna os ajustes gerais para o valor padrão.
    /// </summary>
    /// <param name="id">id da organização</param>
    [HttpDelete("{id}/settings/general")]
    public async Task DeleteGeneralSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.UpdateSettings);
        // Resets general settings by removing the JSON entry stored under
        // OrganizationGeneralSettingsJsonStorageId.
        await subscriptionService.DeleteJsonSettingAsync(sub, Constants.Settings.OrganizationGeneralSettingsJsonStorageId);
    }
    #endregion

    #region Rota DELETE {id}/settings/tags - Retorna os ajustes de tags para o valor padrão
    /// <summary>
    /// Retorna os ajustes de tags para o valor padrão.
    /// </summary>
    /// <param name="id">id da organização</param>
    [HttpDelete("{id}/settings/tags")]
    public async Task DeleteTagsSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.UpdateSettings);
        // Resets tag settings by removing the JSON entry stored under
        // OrganizationTagsSettingsJsonStorageId.
        await subscriptionService.DeleteJsonSettingAsync(sub, Constants.Settings.OrganizationTagsSettingsJsonStorageId);
    }
    #endregion

    #region Rota DELETE {id}/settings/require-folder - Retorna o ajuste de 'Exigir pasta' para o valor padrão
    /// <summary>
    /// Retorna o ajuste de 'Exigir pasta' para o valor padrão.
    /// </summary>
    /// <param name="id">id da organização</param>
    [HttpDelete("{id}/settings/require-folder")]
    public async Task DeleteRequireFolderSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.UpdateSettings);
        // "Require folder" has a typed update method, so it is reset with a null value and the
        // true flag instead of a JSON delete.
        await subscriptionService.UpdateOrganizationRequireFolderSettingsAsync(sub, null, true);
    }
    #endregion

    #region Rota DELETE {id}/settings/signer-positioning - Retorna os ajustes de posicionamento do signatário para o valor padrão
    /// <summary>
    /// Retorna os ajustes de posicionamento do signatário para o valor padrão.
    /// </summary>
    /// <param name="id">id da organização</param>
    [HttpDelete("{id}/settings/signer-positioning")]
    public async Task DeleteSignerPositioningSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.UpdateSettings);
        // Signer positioning has two values, enabled and automatic positioning, hence two nulls
        // before the true flag.
        await subscriptionService.UpdateOrganizationSignerPositioningSettingsAsync(sub, null, null, true);
    }
    #endregion

    #region Rota DELETE {id}/settings/validation-stamp - Retorna os ajustes de carimbo de validação para o valor padrão
    /// <summary>
    /// Retorna os ajustes de carimbo de validação para o valor padrão.
    /// </summary>
    /// <param name="id">id da organização</param>
    [HttpDelete("{id}/settings/validation-stamp")]
    public async Task DeleteValidationStampSettings(Guid id)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.UpdateSettings);
        // Resets validation stamp settings by removing the JSON entry stored under
        // ValidationStampSettingsJsonStorageId.
        await subscriptionService.DeleteJsonSettingAsync(sub, Constants.Settings.ValidationStampSettingsJsonStorageId);
    }
    #endregion

    #region Rota GET {id}/printer-friendly-logo - download da imagem do logo dos ajustes do modo para impressão do envelope.
    /// <summary>
    /// Baixar a imagem do logo dos ajustes do modo para impressão do envelope da organização.
    /// </summary>
    /// <param name="id">id da organização</param>
    /// <returns>A imagem do logo</returns>
    [HttpGet("{id}/printer-friendly-logo")]
    [AuthorizeByAccessTicket()]
    public async Task<IActionResult> GetPrinterFriendlyLogo(Guid id)
    {
        // Authorization comes from AuthorizeByAccessTicket on the action, and no permission call
        // is made in the body. The service returns a pair: Item1 is the image data and Item2 is
        // passed to File as the response content type.
        var imageDataWithExtension = await subscriptionService.GetPrinterFriendlyLogoAsync(id);

        return File(imageDataWithExtension.Item1, imageDataWithExtension.Item2);
    }
    #endregion

    #region Rota GET {id}/validation-stamp-logo - download da imagem do logo dos ajustes do carimbo de validação.
    /// <summary>
    /// Baixar a imagem do logo dos ajustes do carimbo de validação da organização.
    /// </summary>
    /// <param name="id">id da organização</param>
    /// <returns>A imagem do logo</returns>
    [HttpGet("{id}/validation-stamp-logo")]
    [AuthorizeByAccessTicket()]
    public async Task<IActionResult> GetValidationStampLogo(Guid id)
    {
        // Same access-ticket route shape as the printer-friendly logo; the stamp logo pair is
        // unpacked the same way into File.
        var imageDataWithExtension = await subscriptionService.GetValidationStampLogoAsync(id);

        return File(imageDataWithExtension.Item1, imageDataWithExtension.Item2);
    }
    #endregion


    #region Rota POST v2/organizations - Cria uma organização
    /// <summary>
    /// Criar uma nova organização 
    /// </summary>
    /// <param name="request">Objeto para gerar uma nova organização com o nome</param>
    /// <returns>A organização que foi criada com o nome passado</returns>
    [HttpPost]
    [RequireParentIntegrationDisabled]
    public async Task<OrganizationInfoModel> Post(OrganizationPostRequest request)
    {
        // On an instance whose access control is not open, only holders of root
        // EditSysAdminOptions may create organizations.
        if (!accessControlConfig.IsOpen)
        {
            await authService.RequirePermissionAsync(User, SubscriptionSpecifier.Root, Permissions.EditSysAdminOptions);
        }

        // Required in both modes, so on a closed instance the caller needs both root permissions.
        await authService.RequirePermissionAsync(User, SubscriptionSpecifier.Root, Permissions.EditOrgDefinition);
        // The current user agent's id is passed as the creator, and the new entity is mapped with
        // the same converter as the Get route.
        var newOrg = await subscriptionService.CreateAsync(request, BusinessService.UserAgent().Id);
        return mc.ToOrganizationModel(newOrg);
    }
    #endregion

    #region Rota POST {id}/users - Cria um usuario em uma organização
    /// <summary>
    /// Cria um usuário em uma organização
    /// </summary>
    /// <param name="id">id da organização</param>
    /// <param name="request">Dados do usuário com o id da organização</param>
    /// <returns>O usuário criado</returns>
    [HttpPost("{id}/users")]
    [RequireParentIntegrationDisabled]
    public async Task<OrganizationUserModel> PostUser(Guid id, [FromBody] OrganizationUserPostRequest request)
    {
        // Adding a member needs ManageUsers on the organization loaded from the route id.
        var sub = await subscriptionRepository.SelectByIdAsync(id);

        await authService.RequirePermissionAsync(User, sub, Permissions.ManageUsers);
        // The service may return an existing user updated from the request rather than a new one,
        // hence CreateOrUpdate.
        var user = await subscriptionAccessService.CreateOrUpdateUserAsync(sub, request);

        // The last argument is true when the stored name differs from the one sent. For example, a
        // request naming the user "B" for a user whose stored name is "A" gives true, which the
        // converter receives along with the route id.
        return mc.ToOrganizationUser(user, id, request.Name != user.Name);
    }
    #endregion

    #region Rota POST users - Cria um usuario em uma organização - older version
    /// <summary>
    /// Legacy route without an id: it targets the calling application's subscription and reuses the
    /// id overload, including its ManageUsers check.
    /// </summary>
    [DocumentedApi]
    [HttpPost("users")]
    [RequireParentIntegrationDisabled]
    public Task<OrganizationUserModel> PostUser([FromBody] OrganizationUserPostRequest request)
    {
        return PostUser(businessService.ApplicationSubscriptionId(), request);
    }
    #endregion

    #region Rota POST {id}/users/{userId}/welcome-notifications - Envia notificação de boas-vindas para usuário
    /// <summary>
    /// Envia notificação de boas-vindas para usuário
    /// </summary>
    /// <remarks>
    /// Envia uma notificação de boas-vindas para o usuário informado.
    /// 
    /// # Exceções
    /// * O acesso do usuário não existir na organização informada
    /// * Sistema de autenticação não aceita criação de novo acesso em uma organização
    /// </remarks>
    /// <param name="id">id da organização</param>
    /// <param name="userId">id do acesso do usuário que será notificado</param>
    /// <returns>Sucesso caso a notificação seja adicionada a fila de envio de e-mails</returns>
    [HttpPost("{id}/users/{userId}/welcome-notifications")]
    public async Task SendWelcomeNotification(Guid id, Guid userId)
    {
        // Requires ManageUsers. The cases in which no notification is sent are enforced inside
        // SendWelcomeNotificationAsync.
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.ManageUsers);
        await subscriptionAccessService.SendWelcomeNotificationAsync(sub, userId);
    }
    #endregion

    #region Rota PUT {id} - Atualiza a organização
    // nota: é extremamente inseguro permitir renomear as organizações. deixei a rota apenas para o suporte técnico possa renomear as organizações
    [HttpPut("{id}")]
    [RequireParentIntegrationDisabled]
    public async Task Put(Guid id, [FromBody] OrganizationPostRequest request)
    {
        // When DisableOrganizationRenameByNonInstanceAdmin is true, renaming needs the Rename
        // permission at the root; otherwise Rename on this organization is enough.
        var sub = await subscriptionRepository.SelectByIdAsync(id);
        await authService.RequirePermissionAsync(User, appGeneralConfig.DisableOrganizationRenameByNonInstanceAdmin ? SubscriptionSpecifier.Root : new SubscriptionSpecifier(sub.Id), Permissions.Rename);
        // Name and Identifier are both written from the request, so a client that sends only a new
        // name passes whatever Identifier value the request holds.
        await subscriptionService.UpdateAsync(sub, request.Name, request.Identifier);
    }
    #endregion


    #region Rota POST {orgId}/webhooks - Cria webhook para organização indicada
    /// <summary>
    /// Cria webhook para organização indicada
    /// </summary>
    /// <param name="orgId">Id da organização</param>
    /// <param name="request">Configurações do webhook</param>
    /// <returns>Configurações do webhook criado</returns>
    [HttpPost("{orgId}/webhooks")]
    public async Task<WebhookSettingsModel> AddWebhook(Guid orgId, [FromBody] WebhookSettingsData request)
    {
        // Every webhook change needs EditWebhook, a permission separate from the
        // ManageIntegrations flag that decides whether GetDetails shows webhooks.
        var sub = await subscriptionRepository.SelectByIdAsync(orgId);
        await authService.RequirePermissionAsync(User, sub, Permissions.EditWebhook);

        // The service returns a WebhookSettingsModel directly, so no mc mapping takes place.
        var webhook = await webhookService.AddWebhookAsync(sub, request);

        return webhook;
    }
    #endregion

    #region Rota DELETE {orgId}/webhooks/{webhookId} - Apaga webhook
    /// <summary>
    /// Apaga webhook
    /// </summary>
    /// <param name="orgId">Id da organização</param>
    /// <param name="webhookId">Id do webhook a remover</param>
    [HttpDelete("{orgId}/webhooks/{webhookId}")]
    public async Task DeleteWebhook(Guid orgId, Guid webhookId)
    {
        // The loaded subscription is passed to DeleteWebhookAsync along with the webhook id.
        var sub = await subscriptionRepository.SelectByIdAsync(orgId);
        await authService.RequirePermissionAsync(User, sub, Permissions.EditWebhook);
        await webhookService.DeleteWebhookAsync(sub, webhookId);
    }
    #endregion

    #region Rota PUT {orgId}/webhooks/{webhookId} - Actualiza webhook
    /// <summary>
    /// Actualiza webhook
    /// </summary>
    /// <param name="orgId">Id da organização</param>
    /// <param name="webhookId">Id do webhook a actualizar</param>
    /// <param name="request">Novas configurações do hook</param>
    [HttpPut("{orgId}/webhooks/{webhookId}")]
    public async Task<WebhookSettingsModel> UpdateWebhook(Guid orgId, Guid webhookId, [FromBody] WebhookSettingsData request)
    {
        var sub = await subscriptionRepository.SelectByIdAsync(orgId);
        await authService.RequirePermissionAsync(User, sub, Permissions.EditWebhook);

        // Updates use the same settings shape as creation and return the updated settings model
        // from the service.
        var webhook = await webhookService.UpdateWebhookAsync(sub, webhookId, request);

        return webhook;
    }
    #endregion

    #region Rota POST v2/organizations/delete - exclui uma organização
    /// <summary>
    /// Marca a organização como excluída
    /// </summary>
    /// <remarks>
    /// Todos usuários com acesso da organização não terão mais acesso a mesma
    /// </remarks>
    /// <param name="request">Informa a organização e o motivo da exclusão</param>
    [HttpPost("delete")]
    [RequireParentIntegrationDisabled]
    public async Task Delete(OrganizationDeleteRequest request)
    {
        // Deletion uses the same closed-instance rule as creation: when access control is not
        // open, root EditSysAdminOptions is required first.
        if (!accessControlConfig.IsOpen)
        {
            await authService.RequirePermissionAsync(User, SubscriptionSpecifier.Root, Permissions.EditSysAdminOptions);
        }

        // The organization id comes from the request body, not the route, and the invoices-or-not
        // variant is loaded as in GetDetails.
        var sub = await subscriptionRepository.SelectSubscriptionByIdWithInvoicesOrNotAsync(request.OrganizationId);
        // Inside the organization only ViewWithoutDetails is required here. The service also
        // receives the request, which carries the reason, and the current User.
        await authService.RequirePermissionAsync(User, sub, Permissions.ViewWithoutDetails);

        await subscriptionService.DeleteAsync(sub, request, User);
    }
    #endregion


    #region Rota DELETE {id}/users - Deleta usuário de uma organização
    /// <summary>
    /// Delete un usuario de Organization.
    /// </summary>
    /// <param name="id">Id da organização</param>
    /// <param name="userId">Id do usuario</param>
    [HttpDelete("{id}/users/{userId}")]
    [RequireParentIntegrationDisabled]
    public async Task DeleteUser(Guid id, Guid userId)
    {
        // No entity is loaded. The specifier is built straight from the route id, and ManageUsers
        // is required before the service removes the access.
        await authService.RequirePermissionAsync(User, new SubscriptionSpecifier(id), Permissions.ManageUsers);
        await subscriptionAccessService.DeleteAsync(id, userId);
    }
    #endregion


    #region Rota DELETE users/{userId} - Delete un usuario de una Organizacion - older version
    /// <summary>
    /// Delete un usuario de una Organizacion
    /// </summary>
    /// <param name="userId">Id do usuario</param>
    [DocumentedApi]
    [HttpDelete("users/{userId}")]
    [RequireParentIntegrationDisabled]
    public async Task DeleteUser(Guid userId)
    {
        // Legacy route: the organization is the calling application's subscription.
        await DeleteUser(businessService.ApplicationSubscriptionId(), userId);
    }
    #endregion


    #region Rota GET personal/payment-methods, GET {id}/payment-methods - Obtém dados de pagamento de uma organização
    /// <summary>
    /// Obtém os meios de pagamentos da organização informada.
    /// </summary>
    /// <param name="id">Id da organização</param>
    /// <returns>Dados de pagamento</returns>
    [HttpGet("personal/payment-methods")]
    [HttpGet("{id}/payment-methods")]
    public async Task<PaymentMethodsResponse> GetPaymentMethods(Guid? id)
    {
        // Every payment route checks that billing is enabled before resolving the organization, so
        // a disabled instance refuses before any lookup.
        paymentService.EnsureBillingAndPaymentsEnabled();

        // id is null on the personal/ routes, and GetOrInferOrganizationAsync then determines the
        // organization itself; with an id, that organization is used.
        var sub = await subscriptionService.GetOrInferOrganizationAsync(id);
        // Reading payment data needs UseCreditcard, while the routes that change cards or the
        // default method require SetupCreditcard.
        await authService.RequirePermissionAsync(User, sub, Permissions.UseCreditcard);

        // Solicita ao gateway de pagamento os dados do cliente e retorna os métodos de pagamento.
        var customer = await gatewayCustomerRepository.SelectBySubscriptionAndGatewayWithCreditcardsAsync(sub.Id);
        // The customer is loaded together with its credit cards, and the converter turns it into
        // the payment-methods response.
        var result = mc.ToModel(customer);

        return result;
    }
    #endregion

    #region Rota GET personal/payment-methods/default, GET {id}/payment-methods/default - Obtém o método de pagamento padrão de uma organização
    /// <summary>
    /// Obtém o método de pagamento padrão da organização informada.
    /// </summary>
    /// <param name="id">Id da organização</param>
    /// <returns>Método de pagamento padrão</returns>
    [HttpGet("personal/payment-methods/default")]
    [HttpGet("{id}/payment-methods/default")]
    public async Task<PaymentMethodModel> GetDefaultPaymentMethod(Guid? id)
    {
        paymentService.EnsureBillingAndPaymentsEnabled();

        var sub = await subscriptionService.GetOrInferOrganizationAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.UseCreditcard);

        // The default method is looked up by sub.Id alone, after the same billing and
        // UseCreditcard checks as the listing.
        return await gatewayCustomerService.GetDefaultPaymentMethodForSubscriptionAsync(sub.Id);
    }
    #endregion
    #region Rota POST personal/creditcards,  POST {id}/creditcards - Cadastra um cartão de crédito
    /// <summary>
    /// Cadastra um cartão de crédito utilizando um token
    /// </summary>
    /// <param name="id">Id da organização</param>
    /// <param name="request">Informações do nome do cartão, dos quatro últimos dígitos do cartão de crédito e opcionalmente o indicativo para configurar como o meio de pagamento padrão.</param>
    /// <returns> O cartão de crédito o cadastrado.</returns>
    [HttpPost("personal/creditcards")]
    [HttpPost("{id}/creditcards")]
    public async Task<CreditcardModel> CreateCreditcard(Guid? id, CreditcardCreateRequest request)
    {
        paymentService.EnsureBillingAndPaymentsEnabled();

        var sub = await subscriptionService.GetOrInferOrganizationAsync(id);
        // Registering a card needs SetupCreditcard rather than UseCreditcard.
        await authService.RequirePermissionAsync(User, sub, Permissions.SetupCreditcard);

        var creditcard = await gatewayCustomerService.CreateCreditcardAsync(sub, request);
        // SetAsDefault from the request goes to the converter, so the returned model reflects the
        // default flag the caller asked for.
        return mc.ToModel(creditcard, request.SetAsDefault);
    }
    #endregion

    #region Rota DELETE personal/creditcards/{creditcardId} - Remove um cartão de credito
    /// <summary>
    /// Remove um cartão de crédito.
    /// </summary>
    /// <param name="id">Id da organização</param>
    /// <param name="creditcardId">Id do cartão a ser removido</param>
    [HttpDelete("personal/creditcards/{creditcardId}")]
    [HttpDelete("{id}/creditcards/{creditcardId}")]
    public async Task RemoveCreditcard(Guid? id, Guid creditcardId)
    {
        paymentService.EnsureBillingAndPaymentsEnabled();

        var sub = await subscriptionService.GetOrInferOrganizationAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.SetupCreditcard);

        // Removal receives the whole subscription, so a card id that belongs to another
        // organization does not match it.
        await gatewayCustomerService.RemoveCreditcardAsync(sub, creditcardId);
    }
    #endregion

    #region Rota PUT personal/payment-methods/default -Atualiza o método de pagamento padrão
    /// <summary>
    /// Atualiza o método de pagamento padrão de uma organização informada
    /// </summary>
    /// <param name="id">Id da organização</param>
    /// <param name="request">Tipo do Método de pagamento e Id do cartão de credito</param>
    [HttpPut("personal/payment-methods/default")]
    [HttpPut("{id}/payment-methods/default")]
    public async Task UpdateDefaultPaymentMethod(Guid? id, UpdateDefaultPaymentMethodRequest request)
    {
        paymentService.EnsureBillingAndPaymentsEnabled();

        var sub = await subscriptionService.GetOrInferOrganizationAsync(id);
        await authService.RequirePermissionAsync(User, sub, Permissions.SetupCreditcard);

        // The request holds the payment method type and, for cards, the card id; the service
        // applies it to this subscription.
        await gatewayCustomerService.UpdateDefaultPaymentMethodAsync(sub, request);
    }
    #endregion

    #region Rota GET personal/customer-validation, GET {id}/customer-validation - Validação do cliente na Gestão de Cobrança
    /// <summary>
    /// Validar cliente para pagamento do envelope na Gestão da Cobrança
    /// </summary>
    /// <param name="id">Id da organização</param>
    /// <returns>Bandeira, últimos números e validade do token</returns>
    [HttpGet("personal/customer-validation")]
    [HttpGet("{id}/customer-validation")]
    public async Task<GatewayCustomerValidateModel> ValidateCustomer(Guid? id)
    {
        paymentService.EnsureBillingAndPaymentsEnabled();

        var sub = await subscriptionService.GetOrInferOrganizationAsync(id);
        // Validation needs only UseCreditcard, like the read-only payment routes.
        await authService.RequirePermissionAsync(User, sub, Permissions.UseCreditcard);

        // Solicita ao gateway de pagamento a validação do cliente
        return await gatewayCustomerService.ValidateGatewayCustomerAsync(sub);
    }
    #endregion

    #region Rota GET personal/signature-image - Solicitar imagem de assinatura
    /// <summary>
    /// Obtem a configuração da imagem da assinatura da organização do usuario, 
    /// se a configuração não existir mas a validação de imagem estiver ativada na conta da organização retorna uma 
    /// uma imagem com o nome do usuário,
    /// caso não exista nenhuma configuração de imagem nem a validação de imagens está ativada, retorna 404
    /// </summary>
    /// <param name="id">Id da organização, do user, do agent</param>
    /// <returns>Imagem de assinatura</returns>
    [HttpGet("personal/signature-image")]
    [HttpGet("{id}/signature-image")]
    public async Task<SignatureImageModel> GetDefaultSignatureImage(Guid? id, bool returnUserImageIfNotFound)
    {
        // The organization's own image is returned only when an id is given and
        // returnUserImageIfNotFound is false. For example, id present with false takes the first
        // branch; id absent, or the flag true, takes the second.
        if (id is not null && !returnUserImageIfNotFound)
        {
            // The organization's configured image model is returned without consulting the current
            // user.
            return await signatureImageService.GetSubscriptionSignatureImageModelAsync(id);
        }
        else
        {
            //Método identifica pelo Id se o usuario já possui uma configuração de imagem se não existe retorna a configuração da organização passada.
            return await signatureImageService.GetDefaultSignatureImageModelAsync(businessService.UserAgentIfAny(), id);
        }
    }
    #endregion

    #region Rota GET {id}/signature-image-file - Baixar uma imagem de assinatura, se não existir a imagem retorna o nome
    /// <summary>
    /// Baixar a imagem de assinatura da organização.
    /// </summary>
    /// <param name="id">Id da organização para buscar a configuração default</param>
    /// <returns>Baixa a imagem da assinatura se não existir retorna a imagem com Nome</returns>
    [HttpGet("{id}/signature-image-file")]
    [AuthorizeByAccessTicket()]
    public async Task<IActionResult> GetSignatureImage(Guid id)
    {
        // Same access-ticket pattern as the logo routes; Item1 is the image data and Item2 becomes
        // the content type.
        var imageDataWithExtension = await subscriptionService.GetSignatureImageAsync(id);

        return File(imageDataWithExtension.Item1, imageDataWithExtension.Item2);
    }
    #endregion

    #region Rota GET {id}/visual-representation-enabled - Verifica se funcionalidade de representação visual está habilitada na organização 
    /// <summary>
    /// Obtem se a funcionalidade de representação visual está habilitada.
    /// Esse método pode ser chamado sem autenticação.
    /// </summary>
    /// <param name="id">Id da organização</param>
    /// <returns>true ou false</returns>
    [HttpGet("{id}/visual-representation-enabled")]
    [AllowAnonymous()]
    public async Task<bool> GetVisualRepresentationEnabled(Guid? id)
    {
        // Open to anonymous callers, and the nullable id is passed to the service unchanged.
        return await subscriptionService.GetVisualRepresentationEnabledAsync(id);
    }
    #endregion

    #region Rota POST {subId}/users/access - Associa uma lista de usuários ao grupo de acesso à pasta indicada
    /// <summary>
    /// Adiciona os usuários ao grupo de acesso indicada caso o grupo exista, se não existe cria.
    /// 
    /// Os usuários terão as permissões de acesso na pasta e em sub-pastas, assim como os criadores de documentos da Organização.
    /// 
    /// Usuarios que são criadores de documento não precisam ser indicados, e terão acesso a somente as pastas e sub-pastas
    /// pelo grupo de acesso.
    /// </summary>
    /// <param name="subId">Id da organização</param>
    /// <param name="usersIds">Lista de usuários a ser indicada</param>
    [RequirePermission(Permissions.ManageUsers)]
    [HttpPost("{subId}/users/access")]
    public async Task UpdateUserFolderAccesses(Guid subId, [FromBody] List<Guid> usersIds)
    {
        // The permission is required through the RequirePermission attribute rather than an
        // authService call. The route id and the body's user ids go straight to the service
        // without a subscription lookup.
        await subscriptionAccessService.UpdateSubscriptionAccessAsync(subId, usersIds);
    }
    #endregion
}
