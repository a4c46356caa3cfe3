/*
 * Values start at 1 and count up implicitly to 8, so an unset 0 names no member.
 */
namespace Melsano.WebPKI.API.Models {
    public enum CadesPolicies {
        Cms = 1,
        CadesBes,
        CadesT,
        BrazilAdrBasica,
        BrazilAdrTempo,
        BrazilAdrValidacao,
        BrazilAdrCompleta,
        BrazilAdrArquivamento
    }
}
