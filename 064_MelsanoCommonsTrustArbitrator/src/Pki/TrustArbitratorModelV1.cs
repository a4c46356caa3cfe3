using System.Collections.Generic;

namespace Melsano.Commons.TrustArbitrator.Pki
{
    /// <summary>
    /// Settings model for the version stamped by VersionStr; Version is read-only, so it always
    /// reports that constant.
    /// </summary>
    internal class TrustArbitratorModelV1
    {
        public const string VersionStr = "2019-05-09";
        public string Version => VersionStr;
        public List<string> TrustedRoots { get; set; }
        public List<JsonStandardPkis> StandardPkis { get; set; }
    }

    /// <summary>
    /// Values start at 1, so a default zero is not a valid member. Ccee: the energy-market (CCEE) PKI.
    /// </summary>
    public enum JsonStandardPkis { Brazil = 1, Italy, Peru, System, FendaVan, RegistroCivil, Ccee }
}
