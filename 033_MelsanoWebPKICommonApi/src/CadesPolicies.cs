/*
 * Numbered CMS and CAdES signature policies that start at 1, so zero is no policy.
 */
namespace Melsano.WebPki.CommonApi
{
    public enum CadesPolicies
    {
        Cms = 1,
        CadesBes = 2,
        CadesT = 3,
        BrazilAdrBasica = 4,
        BrazilAdrTempo = 5,
        BrazilAdrValidacao = 6,
        BrazilAdrCompleta = 7,
        BrazilAdrArquivamento = 8
    }
}
