/*
 * Administrative endpoints to list, view, create, update and issue new secrets for PSC
 * applications, each guarded by RequirePermission with AdminRead. Actions that take an id load the
 * entity with SelectByIdRequiredAsync before acting on it. Creation checks redirect URIs against
 * the IsPublic flag, collecting errors on BusinessService. It raises them with EnsureValidModel
 * before the repository creates the client without a certificate and returns it with its secret.
 * Updates are delegated to OAuthService under the stored ClientId.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Api.OAuthClients;
using Melsano.Psc.Api.PscApplication;
using Melsano.Psc.Site.Authorization;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Api;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Psc.Site.Controllers;

[Route("api/psc-application")]
[ApiController]
public class PscApplicationsController : BusinessController
{
    private readonly PscApplicationRepository pscApplicationRepository;
    private readonly ModelConverter mc;
    private readonly OAuthService oauthService;
    private readonly JwsService jwsService;
    private readonly PscApplicationService pscApplicationService;

    public PscApplicationsController(BusinessService businessService,
                                    PscApplicationRepository pscApplicationRepository,
                                    ModelConverter mc,
                                    OAuthService oauthService,
                                    JwsService jwsService,
                                    PscApplicationService pscApplicationService) : base(businessService)
    {
        this.pscApplicationRepository = pscApplicationRepository;
        this.mc = mc;
        this.oauthService = oauthService;
        this.jwsService = jwsService;
        this.pscApplicationService = pscApplicationService;
    }


    /// <summary>
    /// Paging and search parameters bind from the query string and go straight to the repository,
    /// whose paginated result is returned unchanged.
    /// </summary>
    [HttpGet]
    [RequirePermission(Permissions.AdminRead, true)]
    public async Task<PaginatedSearchResponse<PscApplicationSummary>> List([FromQuery] PaginatedSearchParams searchParams)
    {
        // Search in database
        var res = await this.pscApplicationRepository.SelectPaginatedAsync(searchParams);
        // Return
        return res;
    }

    [HttpGet("{id}")]
    [RequirePermission(Permissions.AdminRead, true)]
    public async Task<PscApplicationModel> Get(Guid id)
    {
        // Get entity
        var application = await this.pscApplicationRepository.SelectByIdRequiredAsync(id);

        // Convert to model and return
        return this.mc.ToPscApplicationModel(application);
    }

    /// <summary>
    /// The entity is loaded first, then PscApplicationService produces the secret from it; the
    /// response object comes back from the service as is.
    /// </summary>
    [HttpPost("{id}/secret")]
    [RequirePermission(Permissions.AdminRead, true)]
    public async Task<GeneratePscApplicationNewSecretResponse> GenerateNewSecret(Guid id)
    {
        // Get entity
        var application = await this.pscApplicationRepository.SelectByIdRequiredAsync(id);

        // Generate
        var res = await this.pscApplicationService.GenerateNewSecretAsync(application);

        // Return
        return res;
    }

    [HttpPost("new")]
    [RequirePermission(Permissions.AdminRead, true)]
    public async Task<CreatePscApplicationResponse> Create(PscApplicationBaseRequest request)
    {
        // Validation
        // public apps can't have a redirect URI
        if (!request.IsPublic)
        {
            // A null list counts as zero through the null-coalescing fallback, so a non-public
            // request with RedirectURIs missing or empty gets a model error.
            if ((request.RedirectURIs?.Count ?? 0) == 0)
                this.BusinessService.AddModelError(nameof(request.RedirectURIs), "The RedirectURIs field is required for non-public clients.");
        }
        if (request.IsPublic)
        {
            // For public clients only a list with exactly one entry adds an error; a null list
            // yields null, which does not equal 1.
            if (request.RedirectURIs?.Count == 1)
                this.BusinessService.AddModelError(nameof(request.RedirectURIs), "The RedirectURIs field is not valid for public clients.");
        }
        // Errors from both checks are only recorded above; this call raises them together, before
        // anything is written to the database.
        this.BusinessService.EnsureValidModel();

        // Create on database
        var (app, secret) = await this.pscApplicationRepository.CreateAsync(new NewClientWithoutCertificateData(request), certificate: null, isPublic: request.IsPublic);

        // Return
        return new()
        {
            Id = app.Id,
            Secret = secret,
        };
    }

    /// <summary>
    /// The route id only locates the entity; OAuthService identifies the client by
    /// application.ClientId, passed both inside ClientMaintenanceData and as the second argument.
    /// </summary>
    [HttpPut("{id}")]
    [RequirePermission(Permissions.AdminRead, true)]
    public async Task Update(Guid id, PscApplicationUpdateRequest request)
    {
        // Retrieve old
        var application = await this.pscApplicationRepository.SelectByIdRequiredAsync(id);

        // Update on database
        await this.oauthService.UpdateClientAsync(new ClientMaintenanceData(application.ClientId, request), application.ClientId);
    }
}
