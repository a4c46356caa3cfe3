/*
 * Reads the request's User-Agent header. It returns null when there is no context or the header is
 * empty, and truncates it to 512 characters.
 */
using Microsoft.AspNetCore.Http;

namespace Melsano.Signer.Site.Classes;

public static class RequestUserAgent
{
    public const int MaxLength = 512;

    public static string Get(HttpContext httpContext)
    {
        var value = httpContext?.Request.Headers.UserAgent.ToString();
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }
        return value.Length <= MaxLength
            ? value
            : value.Substring(0, MaxLength);
    }
}
