/*
 * Lists authentication choices; None is 0, which is what an unset field reads as.
 */
namespace Melsano.WebPKI.API.Models {
    public enum AuthenticationMethods
    {
        None = 0,
        Basic = 1,
        SslMutal = 2
    }
}
