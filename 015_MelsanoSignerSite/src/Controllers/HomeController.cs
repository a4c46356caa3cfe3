/*
 * Serves the single-page app's index.html to anonymous callers: the page is loaded through the
 * customizable asset loader, and its bytes are returned as UTF-8 text with the content type the
 * loader reports.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Melsano.Spa.Engine.Services;
using System;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Controllers
{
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
            (var page, var contentType) = await assetLoader.GetRequiredAssetAsync( "index.html" );
            return Content(System.Text.Encoding.UTF8.GetString(page), contentType);
            
        }        
    }
}
