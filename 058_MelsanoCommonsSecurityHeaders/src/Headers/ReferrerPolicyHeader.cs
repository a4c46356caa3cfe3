/*
 * Writes the Referrer-Policy header with a token taken from ReferrerPolicyOptions, and rejects
 * missing values at two points.
 */
using System;

namespace Melsano.Commons.SecurityHeaders.Headers;

internal class ReferrerPolicyHeader : SetHeaderPolicy
{
    private readonly string value;

    public ReferrerPolicyHeader(string value)
    {
        // Null and empty strings are refused here; whitespace-only text passes this check.
        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentException("value must be filled", nameof(value));
        }
        this.value = value;
    }

    public override string Header => "Referrer-Policy";

    protected override string GetValue() => this.value;

    public static ReferrerPolicyHeader Build(ReferrerPolicyOptions options)
    {
        // A null Value fails here, before it reaches the constructor check.
        return new ReferrerPolicyHeader(options.Value ?? throw new ArgumentException($"Cannot build a {nameof(ReferrerPolicyHeader)} from a {nameof(ReferrerPolicyOptions)} without a value"));
    }
}
