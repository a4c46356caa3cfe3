/*
 * Composes the HSTS value string through three public presets, all of which go through one private
 * formatter.
 */
using System;

namespace Melsano.Commons.SecurityHeaders.Headers;

public class StrictTransportSecurityOptions : IHeaderOptions
{
    internal string? Value { get; set; }

    public bool HasValue => !string.IsNullOrWhiteSpace(Value);

    public void SetStrictTransportSecurity(TimeSpan? maxAge = null, bool includeSubDomains = false)
    {
        setStrictTransportSecurity(maxAge, includeSubDomains, preload: false);
    }

    public void SetStrictTransportSecurityNoCache(bool includeSubDomains = false)
    {
        setStrictTransportSecurity(TimeSpan.Zero, includeSubDomains, preload: false);
    }

    /// <summary>
    /// Fixed preset of one year with subdomains and preload, giving "max-age=31536000;
    /// includeSubDomains; preload".
    /// </summary>
    public void SetStrictTransportSecurityPreload()
    {
        setStrictTransportSecurity(TimeSpan.FromDays(365), includeSubDomains: true, preload: true);
    }

    private void setStrictTransportSecurity(TimeSpan? maxAge, bool includeSubDomains, bool preload)
    {
        // A null maxAge means the one-year default. The int cast keeps whole seconds only, so 90.5
        // seconds becomes max-age=90, and TimeSpan.Zero gives max-age=0.
        var maxAgeArgument = $"max-age={(int)(maxAge ?? StrictTransportSecurityHeader.DefaultMaxAge).TotalSeconds}";
        var includeSubDomainsArgument = includeSubDomains ? "; includeSubDomains" : string.Empty;
        var preloadArgument = preload ? "; preload" : string.Empty;
        Value = $"{maxAgeArgument}{includeSubDomainsArgument}{preloadArgument}";
    }
}
