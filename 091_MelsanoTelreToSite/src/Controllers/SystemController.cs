/*
 * Serves the app manifest at GET api/system/manifest without authentication. It gets the string
 * from the injected provider and returns it as raw content.
 */
using Melsano.TelreTo.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Controllers;

[AllowAnonymous]
[ApiController]
[Route("api/system")]
public class SystemController(AppManifestProvider appManifestProvider) : ControllerBase
{
    private readonly AppManifestProvider appManifestProvider = appManifestProvider;

    /// <response code="200">The app manifest.</response>
    [HttpGet("manifest")]
    public async Task<IActionResult> GetAppManifest()
    {
        var manifest = await this.appManifestProvider.GetManifestAsync();
        // A ContentResult writes the string as it is, rather than serializing it again as JSON.
        return new ContentResult
        {
            Content = manifest,
        };
    }
}
