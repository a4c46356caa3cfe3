/*
 * Lists XML policy choices numbered 1 to 5, so an unset 0 names none.
 */
namespace Melsano.WebPKI.API.Models {
    public enum XmlPolicies {
        XmlDSig = 1,

        XadesBes,

        BrazilNFe,
        BrazilAdrBasica,
        BrazilAdrTempo
    }
}
