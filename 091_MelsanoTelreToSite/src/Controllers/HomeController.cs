using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Text;

namespace Melsano.TelreTo.Site.Controllers;

/// <summary>
/// The main page of the client-side-app
/// </summary>
[AllowAnonymous]
public class HomeController : Controller
{
    ICustomizableAssetLoader assetLoader;

    /// <summary>
    /// Create the controller
    /// </summary>
    public HomeController(ICustomizableAssetLoader assetLoader)
    {
        this.assetLoader = assetLoader;
    }

    /// <summary>
    /// Serves the main page of the client-side-app
    /// </summary>
    public async Task<IActionResult> Index()
    {
        // The asset is required, so a missing index.html is left to the loader to fail; the bytes
        // are decoded as UTF-8 before being returned.
        var (contents, mimeType) = await assetLoader.GetRequiredAssetAsync("index.html");

        return Content(Encoding.UTF8.GetString(contents), mimeType);
    }
}
