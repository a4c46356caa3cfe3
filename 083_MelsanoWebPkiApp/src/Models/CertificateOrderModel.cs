namespace Melsano.WebPkiApp.Models
{
    /// <summary>
    /// The data of a certificate order as the issue page shows it (filled by Extensions.ToViewModel).
    /// </summary>
    public class CertificateOrderModel
    {
        public string Email { get; set; }
        public string BirthDate { get; set; }
        public string Cnpj { get; set; }
        public string CompanyName { get; set; }
        public string Country { get; set; }
        public string Cpf { get; set; }
        public string Format { get; set; }
        public string Name { get; set; }
        public string Oab { get; set; }
        public string Organization { get; set; }
        public string OrganizationalUnits { get; set; }
        public string PhoneNumber { get; set; }
        public string RG { get; set; }
    }
}
