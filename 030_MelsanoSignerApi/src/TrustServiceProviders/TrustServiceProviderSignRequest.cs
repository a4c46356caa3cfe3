using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.TrustServiceProviders
{
    /// <summary>
    /// Signs with a TSP session authorized by Code and State, both required. KeepSessionActive is
    /// nullable here, unlike in the session variant, so leaving it out can be told apart from
    /// false.
    /// </summary>
    public class TrustServiceProviderSignRequest : BaseTrustServiceProviderSignRequest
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

        /// <summary>Indicates whether the TSP session should remain active after the signature. This is useful when multiple signatures are required in the same session (e.g: rubricar flow).</summary>
        public bool? KeepSessionActive { get; set; }
    }
}
