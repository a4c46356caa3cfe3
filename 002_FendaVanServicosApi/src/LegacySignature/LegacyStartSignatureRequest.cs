using FendaVan.Servicos.Api.CertCheck;
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.LegacySignature
{
    /// <summary>
    /// Starts a signature with a .NET framework WebPki certificate
    /// </summary>
    /// <seealso cref="LegacyStartSignatureResponse"/>
    public class LegacyStartSignatureRequest
    {
        /// <summary>
        /// Certificate to be validated
        /// </summary>
        public byte[] Certificate { get; set; }
    }
}
