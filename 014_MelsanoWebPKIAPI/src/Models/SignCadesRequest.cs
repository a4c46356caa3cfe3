/*
 * Adds CAdES input: a CMS to cosign by path or bytes, the policy, and auto-detect and
 * encapsulated-content flags.
 */
using Melsano.Pki.Cades;

namespace Melsano.WebPKI.API.Models {
    public class SignCadesRequest : SignRequestBase {
        public string CmsToCosignFilePath { get; set; }

        public byte[] CmsToCosignContent { get; set; }

        /// <summary>
        /// An unset value reads as 0, which no CadesPolicies member has.
        /// </summary>
        public CadesPolicies Policy { get; set; }

        public bool AutoDetectCosign { get; set; }

        public bool IncludeEncapsulatedContent { get; set; }
    }
}
