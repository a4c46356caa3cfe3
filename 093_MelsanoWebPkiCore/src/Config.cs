/*
 * Resolves per-user storage locations for the program and caches most computed paths in static
 * fields on first use. The application data folder and its keys subfolder are created on disk when
 * first requested. The pfx, crts, log and cancellation paths are only combined, never created
 * here.
 */
using System;
using System.IO;

namespace Melsano.WebPkiCore
{
    public static class Config
    {
        private static string appDataPath;
        private static string keysDataPath;
        private static string logFilePath;
        private static string cancellationFilePath;

        public static string AppDataPath
        {
            get
            {
                // On Windows this is the local application data folder plus the vendor name.
                // Elsewhere it is a dot-prefixed folder in the user's home, named after the Unix
                // app name.
                return appDataPath ?? (appDataPath = getInitializedPath(PlatformUtil.Platform == Platforms.Windows ?
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BuildConfig.VendorName) :
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "." + BuildConfig.UnixAppName)));
            }
        }

        public static string KeysDataPath
        {
            get { return keysDataPath ?? (keysDataPath = getInitializedPath(Path.Combine(AppDataPath, "keys"))); }
        }

        public static string PfxDataPath
        {
            // Recomputed on each access and, unlike the keys folder, not created here, so a caller
            // must create it before writing into it.
            get { return Path.Combine(AppDataPath, "pfx"); }
        }

        public static string CertificatesDataPath
        {
            get { return Path.Combine(AppDataPath, "crts"); }
        }

        public static string LogFilePath
        {
            get { return logFilePath ?? (logFilePath = Path.Combine(AppDataPath, BuildConfig.ProductName + ".log")); }
        }

        public static string CancellationFilePath
        {
            get { return cancellationFilePath ?? (cancellationFilePath = Path.Combine(AppDataPath, "cancellation-request")); }
        }

        public static bool Trace { get; set; } = false;

        private static string getInitializedPath(string path)
        {
            if (!Directory.Exists(path))
            {
                // The folder is created only when it is missing; an existing folder is reused as
                // is.
                Directory.CreateDirectory(path);
            }

            return path;
        }
    }
}
