namespace Melsano.WebPKI.API.Models {
    /// <summary>
    /// Implicit values: BrazilAdrBasica = 2, DaltalinLegacy = 3.
    /// </summary>
    public enum PadesPolicies {
        Basic = 1,

        BrazilAdrBasica,

        DaltalinLegacy
    }
}
