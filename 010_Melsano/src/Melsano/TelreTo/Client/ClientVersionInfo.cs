using System;
using System.Linq;
using System.Reflection;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// The client version, resolved from the client assembly's informational version metadata.
    /// </summary>
    internal static class ClientVersionInfo
    {
        /// <summary>
        /// Computed once, when the class is first used.
        /// </summary>
        public static readonly string Version = resolveVersion();

        private static string resolveVersion()
        {
            // Exceptions are swallowed so a failure here cannot make the type initializer throw;
            // callers must handle a null Version.
            try
            {
                var assembly = typeof(ClientVersionInfo).Assembly;

                var informational = assembly
                    .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
                    .InformationalVersion;

                if (string.IsNullOrEmpty(informational))
                {
                    return sanitize(assembly.GetName().Version?.ToString());
                }

                // strip any build metadata after '+' (e.g. "5.0.0+abc" -> "5.0.0")
                var plusIdx = informational.IndexOf('+');
                return sanitize(plusIdx < 0 ? informational : informational.Substring(0, plusIdx));
            }
            catch
            {
                // never fail because of version resolution
                return null;
            }
        }

        /// <summary>
        /// Drops spaces and control and non-ASCII characters, e.g. "5.0 beta" -&gt; "5.0beta";
        /// returns null when nothing is left.
        /// </summary>
        private static string sanitize(string version)
        {
            if (version == null)
            {
                return null;
            }

            // keep only visible US-ASCII characters
            var sanitized = new string(version.Where(c => c >= 0x21 && c <= 0x7E).ToArray());
            return sanitized.Length > 0 ? sanitized : null;
        }
    }
}
