/*
 * Validates the signers of a CAdES signature, with an optional cap on how many are checked, and
 * returns one ValidationResults per validated signer.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Stores;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki.Cades {
    public static class CadesSignatureExtensions {

        public static Dictionary<CadesSignerInfo, ValidationResults> ValidateSignatures(
                this CadesSignature signature,
                ICadesPolicyMapperBySignerInfo policyMapper,
                bool trustUncertifiedSigningTime,
                int? maxSignaturesToValidate = null) {
            var result = new Dictionary<CadesSignerInfo, ValidationResults>();
            // Take keeps signer order, so 5 signers with a cap of 3 validates the first 3; a null
            // cap, or one at least the signer count, validates all.
            var signers = maxSignaturesToValidate != null && signature.Signers.Count > maxSignaturesToValidate.Value
					? signature.Signers.Take(maxSignaturesToValidate.Value)
                    : signature.Signers;
            foreach (var signer in signers) {
                // Without trustUncertifiedSigningTime, null is passed instead of the signer's own
                // signing time.
                result[signer] = signature.ValidateSignature(signer, policyMapper, trustUncertifiedSigningTime ? signer.SigningTime : null);
            }
            return result;
        }
    }
}
