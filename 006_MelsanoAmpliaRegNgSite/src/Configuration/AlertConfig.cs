/*
 * Alert settings: an enabled flag and a cache timeout of one minute by default, which can be set
 * as a TimeSpan or in minutes.
 */
namespace Melsano.AmpliaRegNg.Site.Configuration;

public class AlertConfig
{
    public bool Enabled { get; set; }
    public TimeSpan CacheTimeout { get; set; } = TimeSpan.FromMinutes( 1 );
    public double CacheTimeoutMinutes
    {
        get => CacheTimeout.TotalMinutes;
        // Both properties share one stored value; for example, setting 2.5 stores a TimeSpan of 2
        // minutes 30 seconds.
        set => CacheTimeout = TimeSpan.FromMinutes( value );
    }
}
