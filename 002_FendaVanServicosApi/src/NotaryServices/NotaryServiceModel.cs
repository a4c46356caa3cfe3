namespace FendaVan.Servicos.Api.NotaryServices
{
    /// <summary>
    /// Detailed information about a service
    /// </summary>
    public class NotaryServiceModel : NotaryServiceSummary
    {
        /// <summary>
        /// CPF of the service owner
        /// </summary>
        public string OwnerCpf { get; set; }
    }
}
