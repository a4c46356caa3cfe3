using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.CertCheck
{
    /// <summary>
    /// Completes a certificate cheking signature
    /// </summary>
    /// <seealso cref="CompleteCertCheckResponse"/>
    public class CompleteCertCheckRequest
    {
        /// <summary>
        /// Certificate previously sent to be validated
        /// </summary>
        [Required]
        public byte[] Certificate { get; set; }


        /// <summary>
        /// Signature of the data hash returned by the SDK
        /// </summary>
        /// <seealso cref="StartCertCheckResponse.ToSignHash"/>
        [Required]
        public byte[] Signature { get; set; }
    }
}
