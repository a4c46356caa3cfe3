/*
 * Holds an optional trust arbitrator and the allowed electronic signature levels; only advanced is
 * allowed by default, so AllowElectronicSignature starts true.
 */
using Melsano.Pki;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class SignatureTypeValidationContext
    {
        public ITrustArbitrator? TrustArbitrator { get; set; }
        public bool AllowElectronicSignature => AllowSimpleElectronicSignature || AllowAdvancedElectronicSignature;
        public bool AllowSimpleElectronicSignature { get; set; } = false;
        public bool AllowAdvancedElectronicSignature { get; set; } = true;
    }
}
