/*
 * Serves as the base open-signature request: signature by path or content, a validate flag, an
 * optional reference date, trust arbitrators and a clear-policy-arbitrators flag.
 */
using System;
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
    public class OpenSignatureRequest {
        public string SignatureFilePath { get; set; }
        public string SignatureContent { get; set; }
        public bool Validate { get; set; }
        public DateTimeOffset? DateReference { get; set; }
        public List<TrustArbitratorModel> TrustArbitrators { get; set; }
        public bool ClearPolicyTrustArbitrators { get; set; }
    }
}
