/*
 * Holds the endpoint, key and timeout text for scanner clients; an extension turns the timeout
 * text into a TimeSpan, or null when unset.
 */
using System;

namespace Melsano.Scanner.Client
{
    [Obsolete("This class is not intended to be referenced directly by client applications and may be removed in future versions")]
    public abstract class BaseScannerOptions
    {
        public string Endpoint { get; set; }
        public string ApiKey { get; set; }        

        public string Timeout { get; set; }
    }

    public static class BaseScannerOptionsExtensions
    {
        public static TimeSpan? GetTimeoutTimeSpan(this BaseScannerOptions options)
        {
            if (string.IsNullOrEmpty(options.Timeout))
                return null;
            else
                return TimeSpan.Parse(options.Timeout);
        }        
    }
}
