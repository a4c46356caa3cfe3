/*
 * Holds the single X-Content-Type-Options token set by NoSniff; HasValue is false until then.
 */
namespace Melsano.Commons.SecurityHeaders.Headers;

public class XContentTypeOptions : IHeaderOptions
{
    internal string? Value { get; set; }

    public void NoSniff()
    {
        Value = "nosniff";
    }

    public bool HasValue => !string.IsNullOrWhiteSpace(Value);
}
