/*
 * Serves FaceTec SDK resource files ending in .data through an explicit anonymous GET route, so
 * they do not go through the usual static file handling. The action rebuilds the disk path from
 * the content root, the configured SPA root path and the request path. It returns 404 when no file
 * exists there. Otherwise it streams the file as application/octet-stream.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.SpaServices.StaticFiles;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melsano.Signer.Site.Controllers;

[ApiController]
[AllowAnonymous]
public class StaticFileExceptionsController : Controller
{
    private const string UrlSeparator = "/";
    private readonly IWebHostEnvironment env;
    private readonly IOptions<SpaStaticFilesOptions> spaStaticFilesOptions;

    public StaticFileExceptionsController(
        IWebHostEnvironment env,
        IOptions<SpaStaticFilesOptions> spaStaticFilesOptions)
    {
        this.env = env;
        this.spaStaticFilesOptions = spaStaticFilesOptions;
    }

    /// <summary>
    /// Fix FaceTec path resources in url with corrupted encodings
    /// </summary>
    [HttpGet(UrlSeparator + "assets/facetec-sdk/FaceTecSDK.js/resources/{name}.data")]
    public IActionResult GetFaceTecDataFile(string name)
    {
        // This is only the download name sent to the client. The disk path below is built from the
        // full request path, not from this value.
        var fileName = name + ".data";

        // Each part is split on '/' and empty entries are dropped, so Path.Combine joins the
        // pieces with the platform separator. For example, a content root of C:\app, a RootPath of
        // "ClientApp/dist" and a request for /assets/facetec-sdk/FaceTecSDK.js/resources/x.data
        // give C:\app\ClientApp\dist\assets\facetec-sdk\FaceTecSDK.js\resources\x.data.
        var paths = new List<string> { env.ContentRootPath };
        paths.AddRange(spaStaticFilesOptions.Value.RootPath.Split(UrlSeparator, StringSplitOptions.RemoveEmptyEntries));
        paths.AddRange(Request.Path.Value.Split(UrlSeparator, StringSplitOptions.RemoveEmptyEntries));

        var filePath = Path.Combine(paths.ToArray());
        if (!System.IO.File.Exists(filePath))
        {
            return NotFound();
        }

        var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        return File(fileStream, "application/octet-stream", fileName);
    }
}
