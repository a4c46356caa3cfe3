/*
 * Lists arbitrator kinds 1 to 3, so an unset 0 names none.
 */
namespace Melsano.WebPKI.API.Models {
    public enum TrustArbitratorTypes {
        TrustedRoot = 1,

        Tsl = 2,

        Standard = 3
    }
}
