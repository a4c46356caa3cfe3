using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// Answers of the callback routes an outside signing service redirects its pop-up window to.
/// </summary>
public static class CloudUtil
{
    /// <summary>
    /// A page that closes the pop-up window it is shown in (the opener goes on from there).
    /// </summary>
    public static ContentResult CloseWindowContentResult() => new()
    {
        ContentType = "text/html; charset=utf-8",
        Content = "<!DOCTYPE html><html><head><title></title></head><body><script>window.close();</script></body></html>",
    };
}
