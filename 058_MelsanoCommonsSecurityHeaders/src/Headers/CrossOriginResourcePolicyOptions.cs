/*
 * Keeps a single resource-policy token set by one of three methods; a later call replaces an
 * earlier one.
 */
namespace Melsano.Commons.SecurityHeaders.Headers;

public class CrossOriginResourcePolicyOptions : IHeaderOptions
{
    internal string? Value { get; set; }

    public void SameSite()
    {
        Value = "same-site";
    }

    public void CrossOrigin()
    {
        Value = "cross-origin";
    }

    public void SameOrigin()
    {
        Value = "same-origin";
    }

    public bool HasValue => !string.IsNullOrWhiteSpace(Value);
}
