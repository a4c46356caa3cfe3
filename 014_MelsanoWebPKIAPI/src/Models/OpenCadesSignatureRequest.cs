/*
 * Adds CAdES choices: an optional specific policy, a list of acceptable policies, original data by
 * path or bytes, and an encapsulated-content return flag.
 */
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
    public class OpenCadesSignatureRequest : OpenSignatureRequest {
        public CadesPolicies? SpecificPolicy { get; set; }
        public List<CadesPolicies> AcceptablePolicies { get; set; }
        public string OriginalFilePath { get; set; }
        public byte[] OriginalContent { get; set; }
        public bool ReturnEncapsulatedContent { get; set; }
    }
}
