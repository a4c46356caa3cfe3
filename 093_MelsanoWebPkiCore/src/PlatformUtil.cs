/*
 * Detects the operating system once and exposes it both as a Platforms value and as a name string.
 */
using System.Runtime.InteropServices;
using Melsano.WebPki.CommonApi;

namespace Melsano.WebPkiCore
{
    public enum Platforms
    {
        Windows,
        Linux,
        Mac
    }

    public static class PlatformUtil
    {
        /// <summary>
        /// Null until the first successful read of Platform, which then caches the result.
        /// </summary>
        private static Platforms? platform = null;

        public static Platforms Platform
        {
            get
            {
                // Checks run in the order Windows, Linux, OSX; an unrecognized OS throws and is
                // not cached, so every later read throws again.
                if (platform == null)
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        platform = Platforms.Windows;
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        platform = Platforms.Linux;
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                        platform = Platforms.Mac;
                    else
                        throw new WebPkiException("Unknown platform: " + RuntimeInformation.OSDescription);
                }

                return platform.Value;
            }
        }

        public static string GetPlatformName()
        {
            // Mac is reported as "Darwin", its kernel name, while the other platforms use their
            // enum names.
            return Platform switch
            {
                Platforms.Windows => "Windows",
                Platforms.Linux => "Linux",
                Platforms.Mac => "Darwin",
                _ => throw new WebPkiException($"Unknown platform: {Platform}"),
            };
        }
    }
}
