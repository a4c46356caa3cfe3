/*
 * Wraps a chosen opener-policy token as a header policy. The header name gains a -Report-Only
 * suffix when reportOnly is set, and both fields are fixed at construction.
 */
using System;

namespace Melsano.Commons.SecurityHeaders.Headers;

internal class CrossOriginOpenerPolicyHeader : SetHeaderPolicy
{
    private readonly bool reportOnly;
    private readonly string value;

    public CrossOriginOpenerPolicyHeader(string value, bool reportOnly)
    {
        this.reportOnly = reportOnly;
        this.value = value;
    }

    public override string Header => reportOnly ? "Cross-Origin-Opener-Policy-Report-Only" : "Cross-Origin-Opener-Policy";

    protected override string GetValue() => this.value;

    public static CrossOriginOpenerPolicyHeader Build(CrossOriginOpenerPolicyOptions options)
    {
        // Throws ArgumentException only when Value is null; a value from any option method passes
        // through as is.
        return new CrossOriginOpenerPolicyHeader(options.Value
            ?? throw new ArgumentException($"Cannot build a {nameof(CrossOriginOpenerPolicyHeader)} from a {nameof(CrossOriginOpenerPolicyOptions)} without a value"), options.ReportOnly);
    }
}
