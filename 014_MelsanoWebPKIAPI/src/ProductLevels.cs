/*
 * Lists product levels with explicit values, where Undefined 0 is what an unset field reads as.
 */
namespace Melsano.WebPKI.API {
    public enum ProductLevels {
        Undefined = 0,

        /* STANDARD */
        Standard = 1,

        /* CA */
        CA = 2,


        /* PRO */
        Pro = 3
    }
}
