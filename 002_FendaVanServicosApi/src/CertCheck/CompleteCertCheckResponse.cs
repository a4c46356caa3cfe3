using FendaVan.Servicos.Api.CAActivation;
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.CertCheck
{
    /// <summary>
    /// Response to a <see cref="CompleteCertCheckRequest"/>
    /// </summary>
    /// <seealso cref="StartCertCheckResponse"/>
    public class CompleteCertCheckResponse
    {
        /// <summary>
        /// Was the certificate valid
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Results of the validation
        /// </summary>
        public ValidationResultsModel ValidationResults { get; set; }
    }
}
