/*
 * Reads an embedded resource of this assembly into a byte array, after turning a URL-style path
 * into its manifest resource name. The full name is the assembly name, then "Resources", then the
 * converted path. A missing resource throws.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Melsano.FaceTec.Engine.Services
{
    static class ResourceLoader
    {
        private const string UrlSeparator = @"/";
        private const string AssemblySeparator = @".";
        private const string Hifen = @"-";
        private const string Underscore = @"_";

        public static byte[] GetEngineResourceFile(string filename)
        {
            // Order matters: a digit after a dot gets an underscore before slashes become dots, so
            // "v/1.2/a-b.js" becomes "v.1._2.a_b.js". A digit that follows a slash gets no
            // underscore.
            var resourceName = Regex.Replace(filename, @"\.([0-9])", @"._$1") // workaround for . between numbers
                                    .Replace(UrlSeparator, AssemblySeparator)
                                    .Replace(Hifen, Underscore);

            return getFile(resourceName, Assembly.GetAssembly(typeof(ResourceLoader)));
        }

        private static byte[] getFile(string filename, Assembly assembly = default)
        {
            using var source = getResourceStream(filename, assembly);

            using var destination = new MemoryStream();
            source.CopyTo(destination);

            return destination.ToArray();
        }

        private static Stream getResourceStream(string path, Assembly assembly)
        {
            var resourceFullName = getResourceFullName(path, assembly);

            // A null stream means no resource of that name exists; the exception names both the
            // path and the full name that was tried.
            return assembly.GetManifestResourceStream(resourceFullName)
                ?? throw new Exception($"Could not load embedded file \"{path}\" (resourceFullName: {resourceFullName}, assembly: {assembly.FullName})");
        }

        private static string getResourceFullName(string fileName, Assembly assembly) => $"{assembly.GetName().Name}.Resources.{fileName}";
    }
}
