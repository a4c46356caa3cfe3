/*
 * Lists two HTTP verbs; Get is 0, so an unset field reads as Get.
 */
namespace Melsano.WebPKI.API {
    public enum HttpMethods {
        Get = 0,
        Post = 1
    }
}
