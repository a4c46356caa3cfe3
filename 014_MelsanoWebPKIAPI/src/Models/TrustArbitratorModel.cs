/*
 * Holds a trust arbitrator Type with fields for each kind: a standard arbitrator, trusted root
 * bytes, or a TSL URL and root.
 */
using System;

namespace Melsano.WebPki.CommonApi {
    public class TrustArbitratorModel {
        public TrustArbitratorTypes Type { get; set; }
        public StandardTrustArbitrators StandardArbitrator { get; set; }
        public byte[] TrustedRoot { get; set; }
        public string TslUrl { get; set; }
        public byte[] TslRoot { get; set; }
    }
}
