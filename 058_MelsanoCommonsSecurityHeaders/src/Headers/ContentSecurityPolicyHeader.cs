/*
 * Turns ContentSecurityPolicyOptions into a fixed header value once, in Build, using either the
 * custom string as given or the directives joined by CspBuilder. At request time GetValue fills in
 * the "{cspNonce}" placeholder with the value from GetOrGenerateCspNonce. ReportOnly picks the
 * report-only header name.
 */
using Microsoft.AspNetCore.Http;

namespace Melsano.Commons.SecurityHeaders.Headers;

internal class ContentSecurityPolicyHeader : SetScopedHeaderPolicy
{
    private readonly string value;

    public override string Header 
        => reportOnly == false 
            ? "Content-Security-Policy" 
            : "Content-Security-Policy-Report-Only";

    private bool reportOnly { get; }

    private ContentSecurityPolicyHeader(
        string value, bool reportOnly)
    {
        this.reportOnly = reportOnly;
        this.value = value;
    }

    public static ContentSecurityPolicyHeader Build(ContentSecurityPolicyOptions options)
    {
        // A non-blank CustomValue wins outright, and every directive and general source is
        // ignored.
        if (!string.IsNullOrWhiteSpace(options.CustomValue))
        {
            return new ContentSecurityPolicyHeader(options.CustomValue, options.ReportOnly);
        }

        var builder = new CspBuilder();
        options.Directives.ForEach(d => builder.AddDirective(d));
        return new ContentSecurityPolicyHeader(builder.Build(options.GeneralSrc.Sources), options.ReportOnly);
    }

    protected override string GetValue(HttpContext httpContext)
    {
        // Without the placeholder, GetOrGenerateCspNonce is never called for this request.
        if (!value.Contains("{cspNonce}"))
        {
            return value;
        }

        return value.Replace("{cspNonce}", httpContext.GetOrGenerateCspNonce());
    }
}
