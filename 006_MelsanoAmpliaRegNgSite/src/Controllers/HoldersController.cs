/*
 * Streams a holder's stored file to a caller authorized by access ticket, and a query flag chooses
 * between inline preview and download.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/holders")]
public class HoldersController : BusinessController
{
    private readonly HolderService holderService;

    public HoldersController(BusinessService businessService, HolderService holderService) : base(businessService)
    {
        this.holderService = holderService;
    }

    // GET api/holders/{id}/files/{fileId}
    [Spa.Engine.Authorization.AuthorizeByAccessTicket]
    [HttpGet("{id}/files/{fileId}")]
    public async Task<FileStreamResult> GetFile(Guid id, Guid fileId, [FromQuery] bool preview = true)
    {
        var (stream, contentType, contentDisposition) = await this.holderService.GetHolderFileAsync(id, fileId);

        // Preview is the default. When it is false a download name is supplied, which makes
        // ASP.NET Core send the file as an attachment.
        if (preview)
        {
            return this.File(stream, contentDisposition);
        }
        return this.File(stream, contentDisposition, fileDownloadName: contentType);
    }
}
