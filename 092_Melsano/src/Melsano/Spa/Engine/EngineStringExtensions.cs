using System.Globalization;
using System.Text;

namespace Melsano.Spa.Engine;

/// <summary>
/// String normalizations used for searching and for names stored in normalized form.
/// </summary>
public static class EngineStringExtensions
{
    /// <summary>
    /// The form names are stored and compared in: trimmed, upper case, without diacritics.
    /// </summary>
    public static string? DbNormalize(this string? s) => s?.Trim().RemoveDiacritics()!.ToUpperInvariant();

    public static string? RemoveDiacritics(this string? s)
    {
        if (s == null)
        {
            return null;
        }
        var decomposed = s.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(decomposed.Length);
        foreach (var c in decomposed)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            {
                sb.Append(c);
            }
        }
        return sb.ToString().Normalize(NormalizationForm.FormC);
    }

    public static string? RemoveNonAlphanumerics(this string? s) => s == null ? null : new string(s.Where(char.IsLetterOrDigit).ToArray());
}

/// <summary>
/// Per-request values the engine keeps on the HTTP context: the requesting agent and the subscription the request is about.
/// </summary>
public static class EngineHttpContextExtensions
{
    private const string RequestSubscriptionKey = "Melsano.Spa.Engine.RequestSubscription";
    private const string AgentKey = "Melsano.Spa.Engine.Agent";

    public static void SetRequestSubscription(this HttpContext context, SubscriptionSpecifier subscription) => context.Items[RequestSubscriptionKey] = subscription;

    public static SubscriptionSpecifier? GetRequestSubscription(this HttpContext context)
        => context.Items.TryGetValue(RequestSubscriptionKey, out var value) ? (SubscriptionSpecifier?)value : null;

    public static void SetAgent(this HttpContext context, object agent) => context.Items[AgentKey] = agent;

    public static T? GetAgent<T>(this HttpContext context) where T : class
        => context.Items.TryGetValue(AgentKey, out var value) ? value as T : null;

    public static bool HasAgent(this HttpContext context) => context.Items.ContainsKey(AgentKey);
}

/// <summary>
/// Type names as written in C#, with generic arguments (e.g. "Job&lt;Foo&gt;").
/// </summary>
public static class EngineTypeExtensions
{
    public static string ToGenericTypeString(this Type type)
    {
        if (!type.IsGenericType)
        {
            return type.FullName ?? type.Name;
        }
        var name = type.GetGenericTypeDefinition().FullName ?? type.Name;
        name = name.Substring(0, name.IndexOf('`'));
        return $"{name}<{string.Join(",", type.GetGenericArguments().Select(ToGenericTypeString))}>";
    }
}
