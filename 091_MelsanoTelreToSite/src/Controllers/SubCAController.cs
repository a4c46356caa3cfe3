/*
 * HTTP API under api/sub-cas that lists, adds and deletes sub CAs and downloads their certificate
 * files, passing the work to SubCAService. List and Add are gated by the AccessSubCA permission
 * attribute and GetFile by an access ticket. Delete first loads the entity and then checks the
 * same permission against that entity.
 */
using System;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.ClientAppApi.SubCA;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using MPermissions = Melsano.TelreTo.Api.Permissions;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Services;
using System.Collections.Generic;
using Melsano.Spa.Engine.Authorization;

namespace Melsano.TelreTo.Site.Controllers;

[Route("api/sub-cas")]
[ApiController]
public class SubCAController : ControllerBase {
    private readonly SubCAService subCAService;
    private readonly ModelConverter mc;
    private readonly IAuthorizationService authService;
    private readonly EntitiesRepository entitiesRepository;
    public SubCAController(SubCAService subCAService, ModelConverter mc, IAuthorizationService authService, EntitiesRepository entitiesRepository) {
        this.subCAService = subCAService;
        this.mc = mc;
        this.authService = authService;
        this.entitiesRepository = entitiesRepository;
    }

    [HttpGet]
    [RequirePermission(MPermissions.AccessSubCA)]
    public async Task<List<SubCAModel>> List() {
        var list = await subCAService.ListAsync();
        // Each service entity is mapped to its API model by the ModelConverter.
        return list.ConvertAll(mc.ToModel);
    }
    [AuthorizeByAccessTicket]
    [HttpGet("certificates/{certificateId}")]
    public async Task<IActionResult> GetFile(Guid certificateId) {
        // The service supplies the stream, download name and content type, and File returns them
        // as the response body.
        var (stream, fileName, contentType) = await subCAService.GetFileAsync(certificateId);
        return File(stream, contentType, fileName);
    }

    [HttpPost]
    [RequirePermission(MPermissions.AccessSubCA)]
    public async Task Add(SubCARequest request) {
        await subCAService.AddAsync(request);
    }

    /// <summary>
    /// Delete a sub CA.
    /// </summary>
    /// <param name="id">ID of the sub CA to be deleted.</param>
    [HttpDelete("{id}")]
    public async Task Delete(Guid id) {
        // The lookup runs before the permission check, so an unknown ID fails with SubCANotFound
        // whatever the caller's rights.
        var subCA = await entitiesRepository.GetSubCAAsync(id) ?? throw new ApiException(ErrorCodesV2.SubCANotFound, "The sub CA not found");
        // The loaded entity is passed as the resource, unlike the attribute-based checks on List
        // and Add, which have no entity to check against.
        await authService.RequirePermissionAsync(User, subCA, MPermissions.AccessSubCA);
        await subCAService.DeleteAsync(subCA);
    }
}
