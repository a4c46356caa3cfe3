using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.LegacySignature
{
    /// <summary>
    /// Completes the signature with a .NET framework WebPki signed hash
    /// </summary>
    /// <seealso cref="LegacyStartSignatureRequest"/>
    public class LegacyCompleteSignatureRequest
    {
        /// <summary>
        /// Signature of the to-sign hash with a .NET framework WebPki SDK
        /// </summary>
        /// <seealso cref="LegacyStartSignatureResponse.ToSignHash"/>
        public byte[] Signature { get; set; }
    }
}
