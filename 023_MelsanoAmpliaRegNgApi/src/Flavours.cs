/*
 * Regional variants with values 1 to 3 and 7 to 11. The upper-case names, CapeVerde and IcpBrasil
 * are aliases that reuse the values of Brazil, Paraguay or CaboVerde, so they compare equal to
 * those members.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum Flavours
    {
        Brazil = 1,
        Paraguay = 2,
        CaboVerde = 3,
        // Members the site (006) uses.
        [global::Melsano.DataAnnotations.Code("Brazil")] ALR_BRAZIL = Brazil,
        [global::Melsano.DataAnnotations.Code("CaboVerde")] ALR_CAPE_VERT = CaboVerde,
        [global::Melsano.DataAnnotations.Code("Paraguay")] ALR_PARAGUAY = Paraguay,
        [global::Melsano.DataAnnotations.Code("CaboVerde")] CapeVerde = CaboVerde,
        [global::Melsano.DataAnnotations.Code("Brazil")] IcpBrasil = Brazil,
        Gov = 7,
        Ampliatrust = 8,
        Croatia = 9,
        Dominican = 10,
        KantaraUma = 11,
    }
}
