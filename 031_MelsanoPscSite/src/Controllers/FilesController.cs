/*
 * Serves the privacy policy as a file with the bytes and MIME type from the asset loader. Because
 * the route template starts with "/", it answers at /privacy-policy at the site root and not under
 * api/files.
 */
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Psc.Site.Controllers;

[ApiController]
[Route("api/files")]
public class FilesController : ControllerBase
{
  private readonly ICustomizableAssetLoader customizableAssetLoader;

  public FilesController(ICustomizableAssetLoader customizableAssetLoader)
	{
    this.customizableAssetLoader = customizableAssetLoader;
  }

  [AllowAnonymous]
  [HttpGet("/privacy-policy")]
  public async Task<IActionResult> GetPrivacyPolicy()
  {
    (byte[] content, string mimeType) = await customizableAssetLoader.GetRequiredAssetAsync("privacy-policy.html");
    return new FileContentResult(content, mimeType);
  }

}
