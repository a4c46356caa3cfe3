/*
 * Holds one chosen embedder-policy token. Each method overwrites Value, so the last call wins, and
 * HasValue stays false until one runs.
 */
namespace Melsano.Commons.SecurityHeaders.Headers;

public class CrossOriginEmbedderPolicyOptions : IHeaderOptions
{
    public bool ReportOnly { get; set; }
    internal string? Value { get; set; }

    public void RequireCorp()
    {
        Value = "require-corp";
    }

    public void UnsafeNone()
    {
        Value = "unsafe-none";
    }

    public void Credentialless()
    {
        Value = "credentialless";
    }

    public bool HasValue => !string.IsNullOrWhiteSpace(Value);
}
