using FendaVan.Servicos.Api.CertCheck;

namespace FendaVan.Servicos.Api.CAActivation
{
    /// <summary>
    /// Response to a <see cref="CompleteCAActivationRequest"/>
    /// </summary>
    /// <seealso cref="CompleteCAActivationRequest"/>
    public class CompleteCAActivationResponse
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
