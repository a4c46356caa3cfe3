/*
 * Writes the X-Content-Type-Options header using the value from its options object, fixed at
 * construction.
 */
using System;

namespace Melsano.Commons.SecurityHeaders.Headers;

internal class XContentTypeOptionsHeader : SetHeaderPolicy
{
    private readonly string value;

    public XContentTypeOptionsHeader(string value)
    {
        this.value = value;
    }

    public override string Header => "X-Content-Type-Options";

    protected override string GetValue() => this.value;

    public static XContentTypeOptionsHeader Build(XContentTypeOptions options)
    {
        // A null Value, meaning NoSniff was never called, raises ArgumentException.
        return new XContentTypeOptionsHeader(options.Value
            ?? throw new ArgumentException($"Cannot build a {nameof(XContentTypeOptionsHeader)} from a {nameof(XContentTypeOptions)} without a value"));
    }
}
