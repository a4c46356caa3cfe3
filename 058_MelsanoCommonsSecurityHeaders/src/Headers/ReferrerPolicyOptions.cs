/*
 * Records one referrer-policy token chosen through eight methods. Each call overwrites Value, so
 * the last call wins. HasValue stays false until one of them runs, and ReferrerPolicyHeader.Build
 * reads Value as stored.
 */
namespace Melsano.Commons.SecurityHeaders.Headers;

public class ReferrerPolicyOptions : IHeaderOptions
{
    internal string? Value { get; set; }

    public void NoReferrer()
    {
        Value = "no-referrer";
    }

    public void NoReferrerWhenDowngrade()
    {
        Value = "no-referrer-when-downgrade";
    }

    public void SameOrigin()
    {
        Value = "same-origin";
    }

    public void Origin()
    {
        Value = "origin";
    }

    public void StrictOrigin()
    {
        Value = "strict-origin";
    }

    public void OriginWhenCrossOrigin()
    {
        Value = "origin-when-cross-origin";
    }

    public void StrictOriginWhenCrossOrigin()
    {
        Value = "strict-origin-when-cross-origin";
    }

    public void UnsafeUrl()
    {
        Value = "unsafe-url";
    }

    public bool HasValue => !string.IsNullOrWhiteSpace(Value);
}
