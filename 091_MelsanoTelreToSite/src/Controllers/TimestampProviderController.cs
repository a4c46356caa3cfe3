/*
 * Exposes read and test operations for timestamp providers under api/timestamp-providers, with the
 * RemoteAccess permission required at class level. Listing goes through the timestamp manager.
 * Single lookups, tests and call history go through the timestamp service, and ModelConverter
 * turns the entities into response models. Provider calls are looked up by a string id, and their
 * raw response can be downloaded as a file.
 */
using Melsano.Commons;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Timestamp;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Controllers;

[RequirePermission(Permissions.RemoteAccess, true)]
[ApiController]
[Route("api/timestamp-providers")]
public class TimestampProviderController : ControllerBase
{
    private readonly ModelConverter modelConv;
    private readonly TimestampService timestampService;
    private readonly TimestampManager timestampManager;
    private readonly RequestContext requestContext;

    public TimestampProviderController(ModelConverter mc, TimestampService timestampService, TimestampManager timestampManager, RequestContext requestContext)
    {
        this.modelConv = mc;
        this.timestampService = timestampService;
        this.timestampManager = timestampManager;
        this.requestContext = requestContext;
    }


    [HttpGet]
    public List<TimestampProviderSummary> List()
        => this.timestampManager.ListProviders()
                                .Select(p => this.modelConv.ToSummary(p))
                                .ToList();

    [HttpGet("{id}")]
    public TimestampProviderModel GetProvider(Guid id)
    {
        var limit = this.timestampService.GetProvider(id);
        return this.modelConv.ToModel(limit);
    }

    /// <summary>
    /// This action also carries the ApiAccess permission requirement, in addition to the
    /// class-level one.
    /// </summary>
    [RequirePermission(Permissions.ApiAccess, true)]
    [HttpPost("{id}/test")]
    public async Task Test(Guid id)
    {
        // The provider is resolved before the subscription override, so this lookup still runs in
        // the caller's own request context.
        var entity = this.timestampService.GetProvider(id);

        // run this operation under the root subscription
        this.requestContext.OverrideRequestSubscription(SubscriptionSpecifier.Root);

        await this.timestampService.TestProviderAsync(entity);
    }

    [HttpGet("{id}/calls")]
    public async Task<PaginatedSearchResponse<TimestampProviderCallSummary>> ListCalls(Guid id, [FromQuery] TimestampProviderCallSearchParams searchParams)
    {
        return await this.timestampService.ListPaginatedProviderCallsAsync(id, searchParams);
    }

    [HttpGet("calls/{id}")]
    public async Task<TimestampProviderCallModel> GetCall(string id)
    {
        var entity = await this.timestampService.GetRequiredProviderCallAsync(id);
        return this.modelConv.ToModel(entity);
    }

    /// <summary>
    /// This action adds access-ticket authorization. The route sits under requests/, but the id is
    /// still resolved as a provider call id.
    /// </summary>
    [AuthorizeByAccessTicket]
    [HttpGet("requests/{id}/raw-response")]
    public async Task<IActionResult> GetRawResponse(string id)
    {
        var entity = await this.timestampService.GetRequiredProviderCallAsync(id);
        // The service supplies the stream, file name and media type. File() streams the content
        // and sends the name as the download file name.
        var (stream, fileName, mediaType) = await this.timestampService.GetRawResponseAsync(entity);
        return File(stream, mediaType, fileName);
    }
}
