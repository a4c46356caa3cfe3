/*
 * Serves bundled client assets to anonymous callers: the face-api script and its weight files,
 * both read from embedded resources through IResourceLoader.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[AllowAnonymous]
public class ClientAppAssetsController : ControllerBase
{
    private readonly IResourceLoader resourceLoader;
    /// <summary>
    /// The stem used to build the resource name ClientAppAssets.js.&lt;name&gt;.js; the route above
    /// repeats it.
    /// </summary>
    private const string FaceApi = "vladmandic-face-api-1-7-14";

    public ClientAppAssetsController(IResourceLoader resourceLoader)
    {
        this.resourceLoader = resourceLoader;
    }

    [HttpGet("assets/js/vladmandic-face-api-1-7-14.js")]
    public IActionResult GetFaceApiScript()
    {
        return this.getScript(FaceApi);
    }

    private IActionResult getScript(string filename)
    {
        var bytes = this.resourceLoader.GetFile(@$"ClientAppAssets.js.{filename}.js");
        // Scripts are marked publicly cacheable for the engine's bundle cache duration; weight
        // files get no such header.
        this.Response.Headers.CacheControl = new StringValues($"public, max-age={EngineConstants.SpaBundlesCacheDuration}");
        return this.File(bytes, "text/javascript");
    }

    [HttpGet("/weights/{fileName}")]
    public IActionResult GetWeightsFile(string fileName)
    {
        var stream = this.resourceLoader.GetResourceStreamIfExists($"FaceApiWeights.{fileName}");
        // A missing resource yields 404, and the content type is chosen from the requested file
        // name.
        if (stream == null)
        {
            return NotFound();
        }

        var mimeType = MimeTypes.GetMimeType(fileName);
        return File(stream, mimeType);
    }
}
