/*
 * Serves named theme assets anonymously, returning 404 when the loader has no content, and
 * otherwise the bytes with an ETag built from their hash.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Cryptography;
using Melsano.Spa.Engine.Services;
using Microsoft.Net.Http.Headers;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Controllers;

[ApiController]
[AllowAnonymous]
public class ThemeAssetsController : ControllerBase
{
    private ICustomizableAssetLoader assetLoader;
    private IOptions<BindingsConfig> bindingsConfig;

    public ThemeAssetsController(ICustomizableAssetLoader assetLoader, IOptions<BindingsConfig> bindingsConfig)
    {
        this.assetLoader = assetLoader;
        this.bindingsConfig = bindingsConfig;
    }

    [HttpGet("theme-assets/{name}")]
    [ResponseCache(CacheProfileName = "ThemeAssets")]
    public async Task<IActionResult> Get([FromRoute] string name)
    {
        var (content, type) = await assetLoader.GetAssetAsync(name);

        if (content == null)
        {
            // no-store keeps the 404 out of caches despite the ThemeAssets cache profile.
            Response.Headers.CacheControl = "no-store";
            return NotFound();
        }

        if (bindingsConfig.Value.HasCdn())
        {
            Response.Headers.AccessControlAllowOrigin = "*";
        }

        // The ETag is the quoted hex SHA-256 of the bytes, so it changes exactly when the content
        // does and lets File answer a matching If-None-Match with 304.
        var eTag = new EntityTagHeaderValue($"\"{Convert.ToHexString(SHA256.HashData(content))}\"");

        return File(content, type, lastModified: null, entityTag: eTag);
    }
}
