/*
 * Builds absolute signer URIs from the configured default signer URL, resolving any relative path
 * against that base.
 */
using System;

namespace Melsano.WebPkiApp
{
    public static class AppUtil
    {
        public static Uri GetSignerUri()
        {
            return new Uri(WebPkiAppConfig.DefaultSignerUrl);
        }

        public static Uri GetSignerUri(string relativeUri)
        {
            return new Uri(GetSignerUri(), relativeUri);
        }
    }
}
