/*
 * Keeps the current signature session id in per-request HttpContext.Items under a private key
 * object.
 */
namespace Microsoft.AspNetCore.Http;

public static class AppHttpContextExtensions
{
    public static void SetSignatureSessionId(this HttpContext context, Guid sessionId) => context.Items[signatureSessionIdKey] = sessionId;

    /// <summary>
    /// Returns Guid.Empty when no id was set for this request.
    /// </summary>
    public static Guid GetSignatureSessionId(this HttpContext context) => context.Items.TryGetValue(signatureSessionIdKey, out var o) ? (Guid)o! : Guid.Empty;

    static readonly object signatureSessionIdKey = new();
}
