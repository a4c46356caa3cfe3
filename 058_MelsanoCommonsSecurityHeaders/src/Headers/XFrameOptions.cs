/*
 * Stores DENY or SAMEORIGIN in upper case; whichever of the two methods is called last wins.
 */
namespace Melsano.Commons.SecurityHeaders.Headers;

public class XFrameOptions : IHeaderOptions
{
    internal string? Value { get; set; }

    public bool HasValue => !string.IsNullOrWhiteSpace(Value);

    public void Deny()
    {
        Value = "DENY";
    }

    public void SameOrigin()
    {
        Value = "SAMEORIGIN";
    }
}
