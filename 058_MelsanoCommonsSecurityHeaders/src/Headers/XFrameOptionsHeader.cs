/*
 * Writes X-Frame-Options with the token from XFrameOptions, unchanged and fixed at construction.
 */
using System;

namespace Melsano.Commons.SecurityHeaders.Headers;

internal class XFrameOptionsHeader : SetHeaderPolicy
{
    private readonly string value;

    public XFrameOptionsHeader(string value)
    {
        this.value = value;
    }

    public override string Header => "X-Frame-Options";

    protected override string GetValue() => this.value;

    public static XFrameOptionsHeader Build(XFrameOptions options)
    {
        // Throws ArgumentException when neither Deny nor SameOrigin has set Value.
        return new XFrameOptionsHeader(options.Value
            ?? throw new ArgumentException($"Cannot build a {nameof(XFrameOptionsHeader)} from a {nameof(XFrameOptions)} without a value"));
    }
}
