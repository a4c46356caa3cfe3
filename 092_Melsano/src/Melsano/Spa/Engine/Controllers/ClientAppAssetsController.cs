/*
 * Serves embedded client assets anonymously. Each action builds a resource name under
 * ClientAppAssets, loads the bytes from this controller's assembly through IResourceLoader, and
 * returns them as HTML or JavaScript. Scripts also get a public cache header and an optional text
 * substitution.
 */
using Melsano.Commons.SecurityHeaders;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Text;
using System.Text.Encodings.Web;

namespace Melsano.Spa.Engine.Controllers;

[AllowAnonymous]
public class ClientAppAssetsController(IResourceLoader resourceLoader) : ControllerBase
{
    private readonly IResourceLoader resourceLoader = resourceLoader;

    private const string SilentRefresh = "silent-refresh";

    [HttpGet($"{SilentRefresh}.html")]
    [HeaderPolicySet("SilentRefresh")]
    public IActionResult GetSilentRefreshHtml() => getHtml(SilentRefresh);

    private IActionResult getHtml(string filename)
    {
        var file = getFile("ClientAppAssets." + filename + ".html");
        return File(file, "text/html");
    }

    private const string PdfWorker = "pdf.worker-4.8.69.mjs";

    [HttpGet("assets/js/" + PdfWorker)]
    public IActionResult GetPdfWorkerScript() =>
        getScript(PdfWorker);

    /// <summary>
    /// trackingId is JavaScript-encoded, with null becoming empty, before it replaces the
    /// {{googleAnalyticsTrackingId}} placeholder in the script text.
    /// </summary>
    [HttpGet("assets/js/ga.js")]
    public IActionResult GetGoogleAnalyticsScript(string trackingId) =>
        getScript("ga.js", s => s.Replace("{{googleAnalyticsTrackingId}}", JavaScriptEncoder.Default.Encode(trackingId ?? string.Empty)));

    private IActionResult getScript(string filename, Func<string, string>? replaceFunc = null)
    {
        // For example, getScript("ga.js") loads ClientAppAssets.js.ga.js.
        var file = getFile("ClientAppAssets.js." + filename);
        Response.Headers.CacheControl = $"public, max-age={EngineConstants.SpaBundlesCacheDuration}";
        // Substitution decodes the bytes as UTF-8, edits the string and re-encodes it.
        if (replaceFunc is not null)
            file = Encoding.UTF8.GetBytes(replaceFunc(Encoding.UTF8.GetString(file)));
        return File(file, "text/javascript");
    }
    private byte[] getFile(string filename) => resourceLoader.GetFile(filename, GetType().Assembly);
}
