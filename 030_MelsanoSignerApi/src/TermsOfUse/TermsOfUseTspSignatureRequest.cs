using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.TermsOfUse
{
    /// <summary>
    /// Signs a terms-of-use version through a TSP. Code and State are required; VersionId is not
    /// marked required and binds as 0 when omitted.
    /// </summary>
    public class TermsOfUseTspSignatureRequest
    {
        /// <summary>
        /// The TSP session authorization code.
        /// </summary>
        [Required]
        public string Code { get; set; }
        /// <summary>
        /// The TSP session authorization state.
        /// </summary>
        [Required]
        public string State { get; set; }
        /// <summary>
        /// Get from Get Terms of Use GetTermsOfUseActiveByPersonId
        /// </summary>
        public int VersionId { get; set; }
    }
}
