using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.CAActivation
{
    /// <summary>
    /// Request to start a CA activation for updating CA.
    /// </summary>
    public class StartCAActivationRequest
    {
        /// <summary>
        /// Certificate to proceed with activation
        /// </summary>
        [Required]
        public byte[] Certificate { get; set; }
    }
}
