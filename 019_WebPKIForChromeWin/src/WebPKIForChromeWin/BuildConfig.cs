/*
 * Build-wide constants: vendor, version and product names that the host reads when it starts.
 */
namespace WebPKIForChromeWin
{
    static class BuildConfig
    {
        public static string VendorName => "Garmevo Sistemas";
        public static string Version => "2.15.0";
        public static string ProductName => "GarmevoWebSignerForChrome";
        public static string ProductDisplayName => "Web Signer";
    }
}
