/*
 * Holds the sliding cache lifetime for videoconference records, with a minutes view.
 */
namespace Melsano.AmpliaRegNg.Site.Configuration;

public class VideoconferenceCacheConfig
{
    // Sliding expiration to keep Videoconference in Cache
    public TimeSpan CacheRecordSlidingExpiration { get; set; } = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Reads and writes CacheRecordSlidingExpiration in minutes. The default reads as 5, and
    /// setting 0.5 stores 30 seconds.
    /// </summary>
    public double CacheRecordSlidingExpirationMinutes
    {
        get => CacheRecordSlidingExpiration.TotalMinutes;
        set => CacheRecordSlidingExpiration = TimeSpan.FromMinutes(value);
    }
}
