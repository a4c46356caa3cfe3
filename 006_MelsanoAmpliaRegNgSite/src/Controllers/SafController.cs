/*
 * Reads and updates Saf occurrences through ISafService, loading each occurrence by id with
 * GetRequiredAsync before acting on it. Listing, reading and editing are gated by permissions,
 * while the two file endpoints use access-ticket authorization instead.
 */
using System;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Saf;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/saf-occurrences")]
public class SafController : ControllerBase
{
    private readonly ISafService safService;
    private readonly OrderRepository orderRepository;
    private readonly IAuthorizationService authorizationService;

    public SafController(
        ISafService safService,
        OrderRepository orderRepository,
        IAuthorizationService authorizationService)
    {
        this.safService = safService;
        this.orderRepository = orderRepository;
        this.authorizationService = authorizationService;
    }

    [HttpGet]
    [RequirePermission(Permissions.ObterSaf)]
    public async Task<PaginatedSearchResponse<SafOccurrenceSummary>> ListPaginated([FromQuery] SafListPaginatedSearchParams searchParams)
    {
        Order order = null;

        // The order filter is optional. When it is given, the order must exist and the user must
        // also hold VisualizarSolicitacao on that specific order; otherwise the service receives a
        // null order.
        if (!string.IsNullOrEmpty(searchParams.OrderNumber))
        {
            order = await orderRepository.RequiredSelectByNumberAsync(searchParams.OrderNumber);

            await authorizationService.RequirePermissionAsync(User, order, Permissions.VisualizarSolicitacao);
        }
        return await safService.ListPaginatedAsync(searchParams, order);
    }

    [HttpGet("{id}")]
    [RequirePermission(Permissions.ObterSaf)]
    public async Task<SafOccurrenceModel> Get(Guid id)
    {
        var entity = await safService.GetRequiredAsync(id);

        return await safService.GetModelAsync(entity);
    }

    [AuthorizeByAccessTicket]
    [HttpGet("{id}/face-biometrics/{index}")]
    public async Task<IActionResult> GetFaceBiometrics(Guid id, int index = 0, [FromQuery] bool preview = true)
    {
        var entity = await safService.GetRequiredAsync(id);
        var result = await safService.GetFaceBiometricsAsync(entity, index);
        // Item1 is the content and Item3 the content type. With preview true, the default, no file
        // name is set; preview false adds Item2 as the download name, so ASP.NET Core sends the
        // file as an attachment.
        return preview ? File(result.Item1, result.Item3) : File(result.Item1, result.Item3, result.Item2);
    }

    [AuthorizeByAccessTicket]
    [HttpGet("{id}/attachments/{index}")]
    public async Task<IActionResult> GetAttachment(Guid id, int index, [FromQuery] bool preview = true)
    {
        var entity = await safService.GetRequiredAsync(id);
        var result = await safService.GetAttachmentAsync(entity, index);
        // Applies the same preview rule as face biometrics to the attachment at the given index.
        return preview ? File(result.Item1, result.Item3) : File(result.Item1, result.Item3, result.Item2);
    }

    [HttpPost("{id}/top")]
    [RequirePermission(Permissions.EditarSaf)]
    public async Task UpdateTop(Guid id, SafUpdateTopRequest request)
    {
        var entity = await safService.GetRequiredAsync(id);
        // The occurrence is resolved first, so UpdateTopAsync receives the existing entity with
        // the request.
        await safService.UpdateTopAsync(entity, request);
    }
}
