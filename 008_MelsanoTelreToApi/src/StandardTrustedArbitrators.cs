using System;

namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// Standard trust arbitrators a security context may add (stored as flags). Written from its callers:
    /// the site's ModelConverter, Util and TrustArbitratorProvider.
    /// </summary>
    [Flags]
    public enum StandardTrustedArbitrators
    {
        None = 0,
        PkiBrazil = 1,
        PkiItaly = 2,
        WindowsServer = 4,
        PkiBrazilExtended = 8,
        GovBR = 16,
        MelsanoTest = 32,
        FendaVan = 64,
        PkiBrazilAndGovBR = PkiBrazil | GovBR,
        PkiBrazilWithFendaVan = PkiBrazil | FendaVan,
        PkiBrazilWithGovBrAndFendaVan = PkiBrazil | GovBR | FendaVan,
    }
}
