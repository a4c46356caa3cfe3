using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.CAActivation
{
    /// <summary>
    /// Reequest to complete a <see cref="StartCAActivationRequest"/>
    /// </summary>
    /// <seealso cref="StartCAActivationResponse"/>
    public class CompleteCAActivationRequest
    {
        /// <summary>
        /// Signature of the data, returned by the client SDK
        /// </summary>
        /// <seealso cref="StartCAActivationResponse.ToSignHash"/>
        [Required]
        public byte[] Signature { get; set; }
    }
}
