using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// Answers of the callback routes an outside signing service redirects its pop-up window to.
/// </summary>
public static class CloudUtil
{
    /// <summary>
    /// Hands what the signing service's authorization sent back (its code, state or error, and the state the
    /// opener gave) to the opener's page as short-lived cookies named after the service ("csc_code",
    /// "csc_state", "csc_error", "csc_custom_state"), which the page reads once the pop-up closes.
    /// </summary>
    public static void SetCallbackCookies(HttpResponse response, string prefix, string code, string state, string error, string customState)
    {
        var options = new CookieOptions { Path = "/", SameSite = SameSiteMode.Lax, MaxAge = TimeSpan.FromMinutes(5) };
        foreach (var (name, value) in new[] { ("code", code), ("state", state), ("error", error), ("custom_state", customState) })
        {
            if (value != null)
                response.Cookies.Append($"{prefix}_{name}", value, options);
        }
    }

    /// <summary>
    /// A page that closes the pop-up window it is shown in (the opener goes on from there).
    /// </summary>
    public static ContentResult CloseWindowContentResult() => new()
    {
        ContentType = "text/html; charset=utf-8",
        Content = "<!DOCTYPE html><html><head><title></title></head><body><script>window.close();</script></body></html>",
    };
}
