/*
 * Serves certificate revocation lists kept in blob storage: a page of a CA's CRLs, a download link
 * after a Download permission check, and the raw content behind that link. Every action first
 * loads the CRL or CA through BusinessService before checking permission or touching storage.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Crls;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
namespace Melsano.Amplia.Site.Controllers;

[DocumentedApi]
[Route("api/crls")]
public class CrlsController : BusinessController
{
    private readonly ILogger<CrlsController> logger;
    private readonly BusinessService businessService;
    private readonly BlobStorage blobStorage;
    private readonly IAuthorizationService auth;
    private readonly IDownloadLinkProvider downloadLinkProvider;
    private readonly ModelConverter modelConverter;

    public CrlsController(ILogger<CrlsController> logger, BusinessService businessService, BlobStorage blobStorage, IAuthorizationService auth, IDownloadLinkProvider downloadLinkProvider, ModelConverter modelConverter) : base(businessService)
    {
        this.logger = logger;
        this.businessService = businessService;
        this.blobStorage = blobStorage;
        this.auth = auth;
        this.downloadLinkProvider = downloadLinkProvider;
        this.modelConverter = modelConverter;
    }

    [HttpGet("{id}/content-link")]
    public async Task<IActionResult> GetContentDownloadLink(int id)
    {
        var crl = await businessService.GetCrlAsync(id);

        await auth.RequirePermissionAsync(User, crl, Melsano.Amplia.Api.Permissions.Download);

        // The link targets the content route below, which is gated by the access-ticket attribute
        // rather than by this permission check.
        return downloadLinkProvider.GetDownloadLink($"/api/crls/{id}/content");
    }

    [AuthorizeByAccessTicket]
    [HttpGet("{id}/content")]
    public async Task<IActionResult> GetContent(int id)
    {
        var crl = await businessService.GetCrlAsync(id);

        // This is done without authorization checks

        var bytes = await blobStorage.GetAsync(BlobStorageFolders.Crls, $"{crl.CAId}/{crl.Number:D6}");

        return File(bytes, "application/pkix-crl", Util.GetCrlFileName(crl));
    }

    /// <summary>
    /// The leading slash makes this template absolute, so it ignores the controller's api/crls
    /// prefix.
    /// </summary>
    [HttpGet("/api/cas/{caId}/crls")]
    public async Task<PaginatedSearchResponse<CrlModel>> ListFromCA(Guid caId, PaginatedSearchParams searchParams)
    {
        var ca = await businessService.GetCAAsync(caId);

        // Permission is checked once on the CA, and every CRL in the returned page is covered by
        // that check.
        await auth.RequirePermissionAsync(User, ca, Melsano.Amplia.Api.Permissions.Download);

        var response = await businessService.GetCrlsFromCAAsync(ca, searchParams);

        return response.Convert(c => modelConverter.ToModel(c));
    }
}
