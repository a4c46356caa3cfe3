using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Clickwrap;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Signature;
using System.ComponentModel.DataAnnotations;


namespace Melsano.Signer.Api.TrustServiceProviders
{
    /// <summary>
    /// Model for a signature request using an active TSP session.
    /// </summary>
    public class TrustServiceProviderActiveSessionSignRequest : BaseTrustServiceProviderSignRequest
    {
        /// <summary>
        /// The TSP session identifier.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// The TSP session key for security validation.
        /// </summary>
        public string SessionKey { get; set; }
    }
}
