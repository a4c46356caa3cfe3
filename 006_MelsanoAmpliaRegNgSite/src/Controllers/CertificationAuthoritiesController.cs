/*
 * Serves certification authorities over REST: a paginated list, a single read with its coordinator
 * access, create, update, device auditing settings, subscription actions and logo downloads.
 * Endpoints that act on one authority load it from CertificationAuthorityRepository first and then
 * check a permission against that instance through IAuthorizationService. List and Create carry
 * their permission as an attribute instead. CertificationAuthorityService handles create and
 * update, AuthorityService handles coordinator access, auditing and logos, and SubscriptionService
 * handles actions, while BusinessService supplies the user agent recorded on writes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.AmpliaRegNg.Api.Authorities.CertificationAuthorities;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/certification-authorities")]
public class CertificationAuthoritiesController : BusinessController
{
    /// <summary>
    /// Holds the same BusinessService that is passed to the base constructor; actions use it to get
    /// the user agent.
    /// </summary>
    private readonly BusinessService business;
    private readonly CertificationAuthorityRepository certificationAuthorityRepository;
    private readonly SubscriptionService subscriptionService;
    private readonly ModelConverter mc;
    private readonly CertificationAuthorityService certificationAuthorityService;
    private readonly AuthorityService authorityService;
    private readonly IAuthorizationService authService;

    public CertificationAuthoritiesController(
        BusinessService businessService,
        CertificationAuthorityRepository certificationAuthorityRepository,
        SubscriptionService subscriptionService,
        ModelConverter mc,
        CertificationAuthorityService certificationAuthorityService,
        AuthorityService authorityService,
        IAuthorizationService authService) : base(businessService)
    {
        this.business = businessService;
        this.certificationAuthorityRepository = certificationAuthorityRepository;
        this.subscriptionService = subscriptionService;
        this.mc = mc;
        this.certificationAuthorityService = certificationAuthorityService;
        this.authorityService = authorityService;
        this.authService = authService;
    }

    [HttpGet]
    [RequirePermission(Permissions.AUTHORITY_VIEW_DETAILS, allowParentAudit: true)]
    public async Task<PaginatedSearchResponse<AuthoritySummary>> List([FromQuery] AuthoritySearchParams searchParams)
    {
        // The repository returns the page directly; this controller does no model conversion.
        return await this.certificationAuthorityRepository.SelectPaginatedAsync(searchParams);
    }

    [HttpPost("{id}/action")]
    public async Task CreateAction(Guid id, SubscriptionActionRequest request)
    {
        // Actions load the simple form of the authority, while Get, Update and auditing load the
        // full one.
        var ca = await this.certificationAuthorityRepository.SelectSimpleByIdAsync(id);

        await this.authService.RequirePermissionAsync(User, ca, Permissions.AUTHORITY_ADMINISTER);
        await this.subscriptionService.CreateActionAsync(ca, request, this.business.UserAgent());
    }
        
    [HttpGet("{id}")]
    public async Task<CertificationAuthorityModel> Get(Guid id)
    {
        var ca = await this.certificationAuthorityRepository.SelectByIdAsync(id);

        await this.authService.RequirePermissionAsync(User, ca, Permissions.AUTHORITY_VIEW_DETAILS);
        // Coordinator access is fetched only after the permission check passes, and is merged with
        // the authority into one model.
        var sa = await this.authorityService.SelectCoordinatorAccessAsync(ca);
        return this.mc.ToModel(ca, sa);
    }

    [HttpPost]
    [RequirePermission(Permissions.AUTHORITY_ADMINISTER, allowParentAudit: true)]
    public async Task<AuthorityBaseResponse> Create(CertificationAuthorityCreateRequest request)
    {
        // No authority is loaded for a create, so the attribute is this method's only permission
        // check.
        return await certificationAuthorityService.CreateAsync(request, this.business.UserAgent());
    }

    [HttpPut("{id}")]
    public async Task<AuthorityBaseResponse> Update(Guid id, CertificationAuthorityBaseRequest request)
    {
        var ca = await this.certificationAuthorityRepository.SelectByIdAsync(id);

        await this.authService.RequirePermissionAsync(User, ca, Permissions.AUTHORITY_ADMINISTER);
        return await certificationAuthorityService.UpdateAsync(ca, request, this.business.UserAgent());
    }

    [HttpPost("{id}/auditing")]
    public async Task UpdateDeviceAuditing(Guid id, UpdateDeviceAuditingRequest request)
    {
        var ca = await this.certificationAuthorityRepository.SelectByIdAsync(id);

        await this.authService.RequirePermissionAsync(User, ca, Permissions.AUTHORITY_ADMINISTER);

        // Runs only after the administer check succeeds on the loaded authority.
        await this.authorityService.UpdateDeviceAuditingAsync(ca, request);
    }

    [AuthorizeByAccessTicket]
    [HttpGet("{id}/logo/{logoId}")]
    public async Task<FileStreamResult> GetLogo(Guid id, Guid logoId, [FromQuery] bool preview = true)
    {
        // The logo is found by both ids in the certification-authority logos folder; access is
        // governed by the access-ticket attribute rather than a permission call.
        var (stream, fileName, contentType) = await this.authorityService.GetLogoAsync(id, logoId, BlobStorageFolders.CertificationAuthorityLogos);
        // With preview true, the default, no download name is given and the file is served inline;
        // with preview=false the file name is sent, so browsers treat the file as an attachment.
        return preview == true
            ? File(stream, contentType)
            : File(stream, contentType, fileName);
    }
}
