/*
 * Exposes certificate types over REST: a filtered list, a single read, create, update and actions,
 * plus a DNS name check. Reads go through CertificateTypeService and are shaped by ModelConverter
 * for summaries or ScopedModelConverter for full models. Update and CreateAction load the type
 * first, check CERTIFICATE_TYPE_ADMINISTER against it, and then pass it to the service with the
 * user agent from RequestContext. Create checks the same permission through its attribute instead,
 * and ties the new type to the certification authority resolved from the request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.CertificateTypes;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[Route("api/certificate-types")]
[ApiController]
public class CertificateTypesController : ControllerBase
{
    private readonly CertificateTypeService certificateTypeService;
    private readonly ModelConverter modelConverter;
    private readonly ScopedModelConverter scopedModelConverter;
    private readonly IAuthorizationService authService;
    private readonly RequestContext requestContext;
    private readonly CertificationAuthorityRepository certificationAuthorityRepository;

    public CertificateTypesController(
        CertificateTypeService certificateTypeService,
        ModelConverter modelConverter,
        ScopedModelConverter scopedModelConverter,
        IAuthorizationService authService,
        RequestContext requestContext,
        CertificationAuthorityRepository certificationAuthorityRepository)
    {
        this.certificateTypeService = certificateTypeService;
        this.modelConverter = modelConverter;
        this.scopedModelConverter = scopedModelConverter;
        this.authService = authService;
        this.requestContext = requestContext;
        this.certificationAuthorityRepository = certificationAuthorityRepository;
    }

    [DocumentedApi]
    [HttpGet]
    public async Task<List<CertificateTypeSummary>> List([FromQuery] CertificateTypeListParameters searchParams)
    {
        var list = await this.certificateTypeService.ListFromRequestAsync(searchParams);
        // ConvertAll keeps order and count, so an empty service result gives an empty response
        // list.
        return list.ConvertAll(t => modelConverter.ToSummary(t));
    }

    [HttpGet("{id}")]
    public async Task<CertificateTypeModel> Get(Guid id)
    {
        var certificateType = await this.certificateTypeService.GetAsync(id, true);
        // The async scoped converter builds the full model, while List uses the synchronous
        // summary converter.
        return await scopedModelConverter.ToModelAsync(certificateType);
    }

    [HttpPost]
    [RequirePermission(Permissions.CERTIFICATE_TYPE_ADMINISTER)]
    public async Task<CertificateTypeCreateResponse> Create(CertificateTypeCreateRequest request)
    {
        // The ! only silences the nullable warning; no null check is made before the authority is
        // passed to CreateAsync.
        var ca = (await requestContext.GetCertificationAuthorityFromRequestAsync())!;
        return await certificateTypeService.CreateAsync(ca, request, requestContext.GetUserAgent());
    }

    [HttpPost("{id}")]
    public async Task<CertificateTypeBaseResponse> Update(Guid id, CertificateTypeBaseRequest request)
    {
        var certificateType = await this.certificateTypeService.GetAsync(id, true);

        // The permission is checked against the loaded type, so the load must come first, and the
        // update runs only once the check returns.
        await this.authService.RequirePermissionAsync(User, certificateType, Permissions.CERTIFICATE_TYPE_ADMINISTER);
        return await certificateTypeService.UpdateAsync(certificateType, request, requestContext.GetUserAgent());
    }

    [HttpPost("{id}/action")]
    public async Task<CertificateTypeBaseResponse> CreateAction(Guid id, CertificateTypeActionRequest request)
    {
        var certificateType = await this.certificateTypeService.GetAsync(id, true);

        await this.authService.RequirePermissionAsync(User, certificateType, Permissions.CERTIFICATE_TYPE_ADMINISTER);
        return await certificateTypeService.CreateActionAsync(certificateType, request, requestContext.GetUserAgent());
    }

    /// <summary>
    /// Returns the service's verdict on the dnsName query value as a bare true or false.
    /// </summary>
    [HttpGet("dns-name/validation")]
    public bool ValidatePhoneNumber([FromQuery] string dnsName) =>
        certificateTypeService.ValidateDnsName(dnsName);
}
