/*
 * Exposes HTTP endpoints under api/peps that do no work of their own: each action forwards its
 * input to PepService and returns whatever the service yields. Access is checked before an action
 * runs, by RequirePermission attributes on most actions and by an access-ticket attribute on the
 * CSV download.
 */
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api.Pep;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/peps")]
public class PepsController(PepService pepService) : ControllerBase
{
    private PepService pepService = pepService;

    [HttpPost("import")]
    [RequirePermission(Api.Permissions.Purge)]
    public async Task Import(PepImportRequest request)
    {
        await pepService.ImportAsync(request.FileId);
    }

    [HttpGet("imports")]
    [RequirePermission(Api.Permissions.Purge)]
    public async Task<PaginatedSearchResponse<PepImportSummary>> ListImports([FromQuery] PaginatedSearchParams searchParams)
    {
        return await pepService.ListImportsAsync(searchParams);
    }

    [AuthorizeByAccessTicket]
    [HttpGet("imports/{importId}/csv")]
    public async Task<IActionResult> DownloadCsv(System.Guid importId)
    {
        (var stream, var filename, var contentType) = await pepService.DownloadCsvAsync(importId);
        // File(stream, ...) produces a FileStreamResult, which writes the stream to the response
        // and disposes it afterward, with filename used as the download name.
        return File(stream, contentType, filename);
    }

    [HttpPost("list-names-by-cpf")]
    [RequirePermission(Api.Permissions.Pep_SeeMaskedList)]
    public async Task<ListPepNamesByCpfResponse> ListPepNamesByCpf(ListPepNamesByCpfRequest request)
    {
        return await pepService.ListNamesByCpfAsync(request);
    }
}
