/*
 * Inputs for validating a signature type: the trust arbitrator to use and which electronic
 * signatures are allowed.
 */
using Melsano.Pki;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class SignatureTypeValidationContext
    {
        public ITrustArbitrator TrustArbitrator { get; set; }

        public bool AllowElectronicSignature => AllowSimpleElectronicSignature || AllowAdvancedElectronicSignature;

        public bool AllowSimpleElectronicSignature { get; set; }

        /// <summary>
        /// Defaults to true, so a new context allows electronic signatures until this is turned
        /// off.
        /// </summary>
        public bool AllowAdvancedElectronicSignature { get; set; } = true;
    }
}
