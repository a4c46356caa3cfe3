/*
 * Emits Strict-Transport-Security with a value prebuilt by StrictTransportSecurityOptions.
 */
using System;

namespace Melsano.Commons.SecurityHeaders.Headers;

internal class StrictTransportSecurityHeader : SetHeaderPolicy
{
    /// <summary>
    /// One year, used by the options class when no max-age is given; 365 days is 31536000 seconds.
    /// </summary>
    public static readonly TimeSpan DefaultMaxAge = TimeSpan.FromDays(365);
    private readonly string value;

    public StrictTransportSecurityHeader(string value)
    {
        this.value = value;
    }

    public override string Header => "Strict-Transport-Security";

    protected override string GetValue() => this.value;

    public static StrictTransportSecurityHeader Build(StrictTransportSecurityOptions options)
    {
        // Throws ArgumentException if no Set method has run and Value is still null.
        return new StrictTransportSecurityHeader(options.Value ?? throw new ArgumentException($"Cannot build a {nameof(StrictTransportSecurityHeader)} from a {nameof(StrictTransportSecurityOptions)} without a value"));
    }
}
