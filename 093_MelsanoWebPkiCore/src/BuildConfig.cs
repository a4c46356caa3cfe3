/*
 * Supplies fixed build constants: vendor and product names, version, release channel and cloud
 * address. Config uses VendorName and UnixAppName to name the data folder, and ProductName to name
 * the log file.
 */
using System;

namespace Melsano.WebPkiCore
{
    static class BuildConfig
    {
        public static string VendorName
        {
            get { return "Melsano Software"; }
        }

        public static string UnixAppName
        {
            get { return "melsano-webpki"; }
        }

        public static string Version
        {
            get { return "2.14.2"; }
        }

        public static string ProductName
        {
            get { return "WebPkiCore"; }
        }

        public static string ProductDisplayName
        {
            get { return "Web PKI"; }
        }

        public static string CloudUrl
        {
            get { return "https://cloud.vendor.example/"; }
        }

        public static string Channel
        {
            get { return "stable"; }
        }
    }
}
