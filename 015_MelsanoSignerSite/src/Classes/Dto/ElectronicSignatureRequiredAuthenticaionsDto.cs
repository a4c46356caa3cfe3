/*
 * Holds plain flags for whether electronic signing is allowed and which signer verification steps
 * are required.
 */
namespace Melsano.Signer.Site.Classes.Dto
{
    public class ElectronicSignatureRequiredAuthenticaionsDto
    {
        public bool AllowElectronicSignature { get; set; }
        /// <summary>
        /// Each requirement flag is set on its own, so several can be true together.
        /// </summary>
        public bool RequireSms { get; set; }
        public bool RequireAuthenticatorApp { get; set; }
        public bool RequireSelfie { get; set; }
        public bool RequireDatavalid { get; set; }
        public bool RequirePix { get; set; }
    }
}
