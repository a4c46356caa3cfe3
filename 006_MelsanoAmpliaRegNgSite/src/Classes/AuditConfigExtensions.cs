/*
 * Treats audit options as configured, and so as enabled, exactly when their endpoint string is
 * non-null and non-empty.
 */
using Melsano.Audit.Client;

namespace Melsano.AmpliaRegNg.Site.Classes;

public static class AuditConfigExtensions
{
    public static bool IsEnabled(this AuditOptions config)
    {
        return IsConfigured(config);
    }

    public static bool IsConfigured(this AuditOptions config)
    {
        return !string.IsNullOrEmpty(config.Endpoint);
    }
}
