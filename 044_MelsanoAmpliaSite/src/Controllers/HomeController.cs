/*
 * Serves the entry HTML to anonymous callers: Index asks the injected asset loader for index.html,
 * decodes its bytes as UTF-8 text and returns them with the loader's content type.
 */
using Melsano.Spa.Engine.Services;
using System;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;

namespace Melsano.Amplia.Site.Controllers;

[AllowAnonymous]
public class HomeController : Controller
{
    private readonly ICustomizableAssetLoader assetLoader;

    public HomeController(ICustomizableAssetLoader assetLoader)
    {
        this.assetLoader = assetLoader;
    }

    public async Task<IActionResult> Index()
    {
        var (bytes, contentType) = await this.assetLoader.GetRequiredAssetAsync("index.html");
                // The bytes are decoded as UTF-8 whatever charset the returned content type
                // declares.
                return this.Content(Encoding.UTF8.GetString(bytes), contentType);
    }
}
