/*
 * Exposes holder types over HTTP. Listing and creation are scoped to the certification authority
 * that RequestContext resolves from the current request. Reads go through HolderTypeService and
 * are mapped to API models by ModelConverter, and changes are handed to the service together with
 * the caller's user agent. Writes that target an existing holder type load it first and then check
 * ManageHolderTypes against that instance. Creation has no instance to check yet, so it declares
 * the permission on the action instead.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.HolderType;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/holder-types")]
public class HolderTypesController : ControllerBase
{
    private readonly RequestContext requestContext;
    private readonly HolderTypeRepository holderTypeRepository;
    private readonly ModelConverter mc;
    private readonly HolderTypeService holderTypeService;
    private readonly IAuthorizationService authService;
    private readonly CertificationAuthorityRepository certificationAuthorityRepository;

    public HolderTypesController(
        RequestContext requestContext,
        HolderTypeRepository holderTypeRepository,
        ModelConverter mc,
        HolderTypeService holderTypeService,
        IAuthorizationService authService,
        CertificationAuthorityRepository certificationAuthorityRepository)
    {
        this.requestContext = requestContext;
        this.holderTypeRepository = holderTypeRepository;
        this.mc = mc;
        this.holderTypeService = holderTypeService;
        this.authService = authService;
        this.certificationAuthorityRepository = certificationAuthorityRepository;
    }

    [HttpGet]
    public async Task<List<HolderTypeSummary>> ListFromRequestAsync([FromQuery] HolderTypeListParameters searchParams)
    {
        // The list is limited to the request's certification authority, searchParams only filter
        // within it, and each entity is converted to a summary one by one.
        var ca = await requestContext.GetCertificationAuthorityFromRequestAsync();
        var list = await this.holderTypeRepository.ListByCAAsync(ca, searchParams);
        return list.ConvertAll(ht => mc.ToSummary(ht));
    }

    [HttpGet("{id}")]
    public async Task<HolderTypeModel> Get(Guid id)
    {
        // Loads the full holder type through the service and maps it to the detailed model, and
        // lookup by code below follows the same path.
        var holderType = await holderTypeService.GetFullAsync(id);
        return mc.ToModel(holderType);
    }

    [HttpGet("codes/{code}")]
    public async Task<HolderTypeModel> GetByCode(string code)
    {
        var holderType = await holderTypeService.GetFullByCodeAsync(code);
        return mc.ToModel(holderType);
    }

    [HttpPost("{id}/action")]
    public async Task<HolderTypeBaseResponse> CreateAction(Guid id, HolderTypeActionRequest request)
    {
        // The entity is loaded before authorization because the ManageHolderTypes check is
        // evaluated against this holder type instance, not against the caller alone.
        var holderType = await holderTypeService.GetAsync(id);
        await authService.RequirePermissionAsync(User, holderType, Permissions.ManageHolderTypes);

        return await holderTypeService.CreateActionAsync(holderType, request, requestContext.GetUserAgent());
    }
    
    [HttpPost]
    [RequirePermission(Permissions.ManageHolderTypes)]
    public async Task<HolderTypeCreateResponse> Create(HolderTypeCreateRequest request)
    {
        // The new holder type is attached to the certification authority of the current request,
        // and the user agent is passed along with the request data.
        var ca = await requestContext.GetCertificationAuthorityFromRequestAsync();
        return await holderTypeService.CreateAsync(ca, request, requestContext.GetUserAgent());
    }

    [HttpPost("{id}")]
    public async Task<HolderTypeBaseResponse> Update(Guid id, HolderTypeBaseRequest request)
    {
        // Uses the same load-then-authorize order as CreateAction, so an update is checked against
        // the holder type it changes.
        var holderType = await holderTypeService.GetAsync(id);
        await authService.RequirePermissionAsync(User, holderType, Permissions.ManageHolderTypes);

        return await holderTypeService.UpdateAsync(holderType, request, requestContext.GetUserAgent());
    }
}
