/*
 * Versioned data shape for a trust arbitrator, listing trusted roots, standard PKI sets and
 * intermediate CAs under a fixed version string.
 */
using System.Collections.Generic;

namespace Melsano.Commons.TrustArbitrator.Pki
{
    internal class TrustArbitratorModelV2
    {
        public const string VersionStr = "2022-07-21";
        public string Version => VersionStr;
        public List<string> TrustedRoots { get; set; }
        public List<JsonStandardPkis> StandardPkis { get; set; }
        public List<string> IntermediateCAs {  get; set; }
    }
}
