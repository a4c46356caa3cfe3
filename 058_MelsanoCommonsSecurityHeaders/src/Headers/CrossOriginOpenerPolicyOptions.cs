/*
 * Stores one opener-policy token for the header builder. The methods overwrite each other, so the
 * last call wins, and ReportOnly is set independently.
 */
namespace Melsano.Commons.SecurityHeaders.Headers;

public class CrossOriginOpenerPolicyOptions : IHeaderOptions
{
    public bool ReportOnly { get; set; }
    internal string? Value { get; set; }

    public void SameOrigin()
    {
        Value = "same-origin";
    }

    public void SameOriginAllowPopups()
    {
        Value = "same-origin-allow-popups";
    }

    public void UnsafeNone()
    {
        Value = "unsafe-none";
    }

    public bool HasValue => !string.IsNullOrWhiteSpace(Value);
}
