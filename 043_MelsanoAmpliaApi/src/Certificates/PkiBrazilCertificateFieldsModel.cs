namespace Melsano.Amplia.Api.Certificates
{
    /// <summary>
    /// Flat set of PKI Brazil subject fields attached to a certificate model. Every field,
    /// including BirthDate, is a plain string, so no format or date validation applies here; values
    /// are passed as text and parsing is left to the consumer.
    /// </summary>
    public class PkiBrazilCertificateFieldsModel
    {
        /// <summary>
        /// Person's legal name
        /// </summary>
        public string Responsavel { get; set; }

        /// <summary>
        /// Person's legal identifier on ICP Brasil
        /// </summary>
        public string Cpf { get; set; }

        /// <summary>
        /// Company legal identifier on ICP-Brsail
        /// </summary>
        public string Cnpj { get; set; }

        /// <summary>
        /// Company's name
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Person's birth date
        /// </summary>
        public string BirthDate { get; set; }

        /// <summary>
        /// Lawyer's office state
        /// </summary>
        public string OabUF { get; set; }
        
        /// <summary>
        /// Lawyer's office number
        /// </summary>
        public string OabNumero { get; set; }
        
        /// <summary>
        /// RG's issuer
        /// </summary>
        public string RGEmissor { get; set; }

        /// <summary>
        /// RG's issuer state code
        /// </summary>
        public string RGEmissorUF { get; set; }
        
        /// <summary>
        /// RG's number
        /// </summary>
        public string RGNumero { get; set; }
    }
}
