/*
 * Returns stored sensitive biometric content for a token passed in the query string, with no
 * sign-in required. Access therefore rests entirely on what the data service does with that token.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers;

[Route("api/bio/sensitive-data")]
[ApiController]
public class BioSensitiveDataController : ControllerBase
{
    public BioSensitiveDataController(BioSensitiveDataService bioSensitiveDataService)
    {
        _bioSensitiveDataService = bioSensitiveDataService;
    }

    [HttpGet]
    [AllowAnonymous]
    public async Task<IActionResult> GetSensitiveData([FromQuery] string t)
    {
        var blobModel = await _bioSensitiveDataService.GetDataAsync(t);

        // Together these three headers ask browsers and older HTTP/1.0 caches not to reuse the
        // response.
        Response.Headers.CacheControl = "private, max-age=0, must-revalidate";
        Response.Headers.Pragma = "no-cache";
        Response.Headers.Expires = "0";
        return File(blobModel.Content, blobModel.ContentType);
    }

    private BioSensitiveDataService _bioSensitiveDataService;
}
