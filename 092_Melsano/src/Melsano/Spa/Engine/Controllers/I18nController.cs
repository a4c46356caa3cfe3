/*
 * Serves translation files by language code to anonymous callers. It returns 404 when the provider
 * yields null for the requested language, and otherwise the file serialized as JSON.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Melsano.Spa.Engine.Services;

namespace Melsano.Spa.Engine.Controllers;

[ApiController]
public class I18nController : Controller
{
    private readonly ITranslationFileProvider translationFileProvider;
    public I18nController(ITranslationFileProvider translationFileProvider)
    {
        this.translationFileProvider = translationFileProvider;
    }

    [AllowAnonymous]
    [HttpGet("/api/i18n/{lang}")]
    public async Task<IActionResult> GetTranslationFile(string lang)
    {
        var file = await this.translationFileProvider.GetTranslationFileAsync(lang);
        if(file is null)
        {
            return NotFound();
        }
        return Json(file);
    }
}
