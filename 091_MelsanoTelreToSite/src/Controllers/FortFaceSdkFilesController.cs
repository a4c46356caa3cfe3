/*
 * Serves JavaScript files of the FortFace SDK to anonymous callers under the AllowAll CORS policy
 * and a named header policy set. The route's version and file name are escaped into a resource
 * key, and the resource loader is asked for that key. When the resource is missing, the request is
 * logged and answered with 404.
 */
using Melsano.Commons.SecurityHeaders;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers;

/// <summary>
/// Serves files for the FortFace SDK
/// </summary>
[AllowAnonymous]
[EnableCors("AllowAll")]
[HeaderPolicySet("FaceTecBrowserSdk")]
public class FortFaceSdkFilesController : ControllerBase
{
    private readonly IResourceLoader resourceLoader;
    private readonly ILogger<FortFaceSdkFilesController> logger;

    /// <summary>
    /// Create a controller instance
    /// </summary>
    public FortFaceSdkFilesController(IResourceLoader resourceLoader, ILogger<FortFaceSdkFilesController> logger)
    {
        this.resourceLoader = resourceLoader;
        this.logger = logger;
    }

    /// <summary>
    /// Get FortFace SDK files
    /// </summary>
    [HttpGet("assets/fortface-sdk/{sdk_version}/{name}.js")]
    public IActionResult GetFortFaceScript(string sdk_version, string name)
    {
        return getFortFaceSdkResourceFile(sdk_version, escapeFileName(name) + ".js", "text/javascript");
    }

    private IActionResult getFortFaceSdkResourceFile(string version, string path, string mimeType)
    {
        // Key example: version 9.6.1-beta and name core.min give
        // ClientAppResources.FortFace.9_6_1_beta.core_min.js. Hyphens are replaced only in the
        // version, so a hyphen in the name stays as it is.
        var content = resourceLoader.GetFileIfExists($"ClientAppResources.FortFace.{escapePathName(version)}.{path}");
        if (content == null)
        {
            logger.LogInformation("FortFace SDK file not found -- version: {Version}, path: {Path}", version, path);
            return NotFound();
        }

        return File(content, mimeType);
    }

    private static string escapePathName(string str) => escapeFileName(str).Replace("-", "_");

    private static string escapeFileName(string str) => str.Replace(".", "_");
}
