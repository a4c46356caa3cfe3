/*
 * Lists standard arbitrator choices numbered 1 to 4, so an unset 0 names none.
 */
namespace Melsano.WebPKI.API.Models {
    public enum StandardTrustArbitrators {
        PkiBrazil = 1,
        PkiItaly,
        PkiPeru,
        Windows
    }
}
