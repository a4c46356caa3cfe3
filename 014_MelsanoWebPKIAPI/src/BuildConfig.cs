/*
 * Fixed build settings: vendor name, cloud URL and release channel; the dialogs compare Channel
 * with "release" to decide on a warning.
 */
namespace Melsano.WebPKI.API {
   static class BuildConfig {
      public static string VendorName {
         get {
            return "Melsano Software";
         }
      }

      public static string CloudUrl {
         get {
            return "https://cloud.vendor.example";
         }
      }

      public static string Channel {
         get {
            return "release";
         }
      }
   }
}
