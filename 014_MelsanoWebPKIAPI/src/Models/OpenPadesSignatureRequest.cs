/*
 * Adds a PAdES policy, which, unlike the CAdES one, is not nullable.
 */
using Melsano.Pki;

namespace Melsano.WebPki.CommonApi {
    public class OpenPadesSignatureRequest : OpenSignatureRequest {
        public PadesPolicies SpecificPolicy { get; set; }
    }
}
