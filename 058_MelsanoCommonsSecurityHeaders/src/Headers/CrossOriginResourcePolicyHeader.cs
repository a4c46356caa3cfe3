/*
 * Emits Cross-Origin-Resource-Policy with a value fixed at construction. Unlike the embedder and
 * opener headers, it has no report-only variant.
 */
using System;

namespace Melsano.Commons.SecurityHeaders.Headers;

internal class CrossOriginResourcePolicyHeader : SetHeaderPolicy
{
    private readonly string value;

    public CrossOriginResourcePolicyHeader(string value)
    {
        this.value = value;
    }

    public override string Header => "Cross-Origin-Resource-Policy";

    protected override string GetValue() => this.value;

    public static CrossOriginResourcePolicyHeader Build(CrossOriginResourcePolicyOptions options)
    {
        // A null Value means no option method was called and raises ArgumentException.
        return new CrossOriginResourcePolicyHeader(options.Value
            ?? throw new ArgumentException($"Cannot build a {nameof(CrossOriginResourcePolicyHeader)} from a {nameof(CrossOriginResourcePolicyOptions)} without a value"));
    }
}
