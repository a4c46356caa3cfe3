/*
 * Turns a CrossOriginEmbedderPolicyOptions value into a fixed header policy. The report-only flag
 * picks which of two header names is written, and the value itself is emitted unchanged.
 */
using System;

namespace Melsano.Commons.SecurityHeaders.Headers;

internal class CrossOriginEmbedderPolicyHeader : SetHeaderPolicy
{
    private readonly string value;

    public CrossOriginEmbedderPolicyHeader(string value, bool reportOnly)
    {
        this.value = value;
        this.reportOnly = reportOnly;
    }

    private bool reportOnly { get; set; }

    public override string Header => reportOnly ? "Cross-Origin-Embedder-Policy-Report-Only" : "Cross-Origin-Embedder-Policy";

    protected override string GetValue() => this.value;

    public static CrossOriginEmbedderPolicyHeader Build(CrossOriginEmbedderPolicyOptions options)
    {
        // Only a null Value throws ArgumentException, which means none of the option setter
        // methods ran.
        return new CrossOriginEmbedderPolicyHeader(options.Value ?? throw new ArgumentException($"Cannot build a {nameof(CrossOriginEmbedderPolicyHeader)} from a {nameof(CrossOriginEmbedderPolicyOptions)} without a value"), options.ReportOnly);
    }
}
