/*
 * Exposes the assembly that defines Pkcs11InteropFactories and maps library names for loading: on
 * Linux, the names libdl, dl and libdl.so become libdl.so.2 and are logged; any other name, or any
 * name on another platform, is returned unchanged.
 */
using System.Collections.Generic;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.Common;
using System.Reflection.Emit;
using System.Linq;
using System.Reflection;

namespace Melsano.Pki.Pkcs11 {
  public static class Pkcs11Util {
    static readonly Assembly assembly =
        typeof (Pkcs11InteropFactories).Assembly;

    public static Assembly InternalLibAssembly {
        get { return assembly; }
    }

    private static readonly List<string> unixDlLibNames = new List<string> {
      "libdl",
      "dl",
      "libdl.so"
    };
    const string libDl2Name = "libdl.so.2";

    public static string MapLibrary(string libraryName) {

      if (Platform.IsLinux) {
        // Matching is exact and case-sensitive, so "libdl.so" maps to "libdl.so.2" but "LibDl" or
        // "libdl.so.1" is returned as given.
        if (unixDlLibNames.Any(n => n == libraryName)) {
          Logger.Info("Mapping linux lib: " + libraryName);
          return libDl2Name;
        }
      }
      return libraryName;
    }
  }
}
