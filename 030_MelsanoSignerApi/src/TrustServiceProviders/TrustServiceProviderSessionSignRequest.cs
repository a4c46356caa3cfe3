using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Clickwrap;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Signature;
using System.ComponentModel.DataAnnotations;


namespace Melsano.Signer.Api.TrustServiceProviders
{
    /// <summary>
    /// Model for a signature request using a TSP session.
    /// </summary>
    public class TrustServiceProviderSessionSignRequest : BaseTrustServiceProviderSignRequest
    {


        /// <summary>
        /// The TSP session id.
        /// </summary>
        [Required]
        public string Session { get; set; }

        /// <summary>
        /// Indicates whether the session was created using cloudhub.
        /// </summary>
        public bool ViaCloudhub { get; set; }

        /// <summary>Indicates whether the session should remain active after the signature. This is useful when multiple signatures are required in the same session (e.g: rubricar flow).</summary>
        public bool KeepSessionActive { get; set; }




    }
}
