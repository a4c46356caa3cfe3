/*
 * Parses Endpoint into a Uri, which throws for a null or malformed value. Reports the options as
 * configured only when both key and secret contain non-whitespace text.
 */
using System;

namespace Melsano.SerproClient
{
    public static class SerproOptionsExtensions
    {
        public static Uri GetEndpointUri(this SerproOptions options)
        {
            return new Uri(options.Endpoint);
        }

        public static bool IsConfigured(this SerproOptions options)
        {
            return !(
                string.IsNullOrWhiteSpace(options.ConsumerKey) ||
                string.IsNullOrWhiteSpace(options.ConsumerSecret)
            );
        }
    }
}
