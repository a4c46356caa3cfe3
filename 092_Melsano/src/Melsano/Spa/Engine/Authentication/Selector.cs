namespace Melsano.Spa.Engine.Authentication;

/// <summary>
/// Scheme selectors for bearer tokens (in place of the IdentityModel access-token-validation package, not served here).
/// </summary>
internal static class Selector
{
    /// <summary>
    /// Forwards requests whose bearer token is a reference token (no dots, so not a JWT) to the given scheme;
    /// JWTs stay with the current scheme.
    /// </summary>
    public static Func<HttpContext, string?> ForwardReferenceToken(string scheme = "introspection")
    {
        return context =>
        {
            var header = context.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var token = header.Substring("Bearer ".Length).Trim();
            return token.Contains('.') ? null : scheme;
        };
    }
}
