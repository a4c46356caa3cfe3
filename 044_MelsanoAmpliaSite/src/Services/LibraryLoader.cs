/*
 * Installs a native-library resolver for the PKCS#11 library's internal assembly so that its
 * DllImport names can be redirected. Configure affects only loads resolved after it runs. A second
 * call throws, because .NET allows one resolver per assembly.
 */
using Melsano.Pki.Pkcs11;
using Microsoft.Extensions.Logging;
using System.Runtime.InteropServices;

namespace Melsano.Amplia.Site.Services
{
    public class LibraryLoader
    {
        private readonly ILogger<LibraryLoader> logger;

        public LibraryLoader(ILogger<LibraryLoader> logger)
        {
            this.logger = logger;
        }

        public void Configure()
        {
            NativeLibrary.SetDllImportResolver(Pkcs11Util.InternalLibAssembly, dllImportResolver);
        }

        private IntPtr dllImportResolver(string libraryName, System.Reflection.Assembly assembly, DllImportSearchPath? dllImportSearchPath)
        {

            string mappedLibraryName = Pkcs11Util.MapLibrary(libraryName);

            // When Pkcs11Util maps the name to a different one, the mapped library is tried first.
            // A failure there is logged and falls back to the original name, whose own failure is
            // not caught.
            if (mappedLibraryName != libraryName)
            {
                try
                {
                    logger.LogInformation("Load mapped lib attempt: " + mappedLibraryName);
                    var nativeLibrary = NativeLibrary.Load(
                        mappedLibraryName, assembly, dllImportSearchPath);
                    return nativeLibrary;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Error on mapped lib attempt " + mappedLibraryName);
                }
            }

            logger.LogInformation("Load original lib attempt: " + libraryName);
            return NativeLibrary.Load(libraryName, assembly, dllImportSearchPath);
        }

    }
}
