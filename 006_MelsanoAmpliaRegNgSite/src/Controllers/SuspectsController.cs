/*
 * Exposes the suspect HTTP API under api/suspects. Each action passes the request to the suspect
 * service and builds a SuspectSummary from the returned entity. The list, read and write actions
 * carry RequirePermission attributes, and the order listing adds a check against the specific
 * order. The face-biometrics action uses an access-ticket attribute instead and streams the stored
 * file.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Suspects;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using System.Net.Mime;
using System.Security.Claims;
using System.Text.Json.Serialization;
using Api = Melsano.AmpliaRegNg.Api;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/suspects")]
public class SuspectsController : ControllerBase
{
    readonly ISuspectService suspectService;
    readonly ModelConverter mc;
    readonly OrderRepository orderRepository;
    readonly IAuthorizationService authorizationService;

    public SuspectsController(ISuspectService suspectService, ModelConverter mc, OrderRepository orderRepository, IAuthorizationService authorizationService)
    {
        this.suspectService = suspectService;
        this.mc = mc;
        this.orderRepository = orderRepository;
        this.authorizationService = authorizationService;
    }

    /// <summary>
    /// ListTop and List call the same service method and differ only in the topOnly flag, so paging
    /// and filtering rules are shared between them.
    /// </summary>
    [HttpGet("top")]
    [RequirePermission(Permissions.ListSuspects)]
    public async Task<PaginatedSearchResponse<SuspectSummary>> ListTop([FromQuery] PaginatedSearchParams searchParams)
    {
        return await this.suspectService.ListAsync(searchParams, topOnly: true);
    }

    [HttpGet]
    [RequirePermission(Permissions.ListSuspects)]
    public async Task<PaginatedSearchResponse<SuspectSummary>> List([FromQuery] PaginatedSearchParams searchParams)
    {
        return await this.suspectService.ListAsync(searchParams, topOnly: false);
    }


    /// <summary>
    /// The order is looked up by number first because the ReadOrder permission is then checked
    /// against that specific order, on top of the ListSuspects attribute. The service lists by the
    /// loaded order, not by the raw number.
    /// </summary>
    [HttpGet("order")]
    [RequirePermission(Permissions.ListSuspects)]
    public async Task<PaginatedSearchResponse<SuspectSummary>> ListByOrder([FromQuery] SuspectListByOrderPaginatedSearchParams searchParams)
    {
        var order = await orderRepository.RequiredSelectSimpleByNumberAsync(searchParams.OrderNumber);
        await authorizationService.RequirePermissionAsync(User, order, Api.Permissions.ReadOrder);
        
        return await this.suspectService.ListByOrderAsync(order, searchParams);
    }


    [HttpPost]
    [RequirePermission(Permissions.ManageSuspects)]
    public async Task<SuspectSummary> Post(SuspectRegisterRequest request)
    {
        var entry = await suspectService.CreateAsync(request);
        return mc.ToSummary(entry);
    }

    [HttpPut("{id}")]
    [RequirePermission(Permissions.ManageSuspects)]
    public async Task<SuspectSummary> Put(Guid id, SuspectRegisterRequest request)
    {
        // The existing entry is fetched by id and handed to UpdatedAsync. The summary is then
        // built from that same instance, so it reflects whatever the update set on it.
        var entry = await suspectService.SelectRequiredAsync(id);
        await suspectService.UpdatedAsync(entry, request);
        return mc.ToSummary(entry);
    }


    [HttpGet("{id}")]
    [RequirePermission(Permissions.ListSuspects)]
    public async Task<SuspectSummary> Get(Guid id)
    {
        var entry = await suspectService.SelectRequiredAsync(id);
        return mc.ToSummary(entry);
    }


    /// <summary>
    /// This action carries AuthorizeByAccessTicket rather than RequirePermission, so it does not
    /// use the ListSuspects attribute that the other read actions have.
    /// </summary>
    [AuthorizeByAccessTicket]
    [HttpGet("{id}/face-biometrics")]
    public async Task<IActionResult> GetFaceBiometrics(Guid id, [FromQuery] bool preview = true)
    {
        var suspect = await suspectService.SelectRequiredAsync(id);
        var (stream, fileName, mimeType) = await suspectService.GetFaceBiometrics(suspect);
        // With preview true (the default) no download name is given, so the file is served inline.
        // Passing preview=false adds the file name, which ASP.NET Core sends as an attachment
        // Content-Disposition.
        return preview ? File(stream, mimeType) : File(stream, mimeType, fileName);
    }
}
