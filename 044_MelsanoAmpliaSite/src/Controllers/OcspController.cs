/*
 * Answers OCSP requests posted to /ocsp/{name}: the raw request body is handed with the name to
 * OcspService, and its bytes are returned as an OCSP response. The route allows anonymous HTTP
 * access and is hidden from API docs.
 */
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

[ApiExplorerSettings(IgnoreApi = true)]
[AllowAnonymous]
[AllowHttp]
public class OcspController : Controller
{
    private readonly OcspService ocspService;

    public OcspController(OcspService ocspService)
    {
        this.ocspService = ocspService;
    }

    [HttpPost]
    [Route("/ocsp/{name}")]
    public async Task<IActionResult> OcspByName(string name)
    {
        // The whole body is buffered in memory because the service takes a complete byte array.
        using var buffer = new MemoryStream();
        await Request.Body.CopyToAsync(buffer);
        var requestBytes = buffer.ToArray();
        var responseBytes = await ocspService.CreateOcspResponseAsync(name, requestBytes);
        return File(responseBytes, "application/ocsp-response");
    }
}
