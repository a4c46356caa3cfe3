using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Individual certificate parameters in DALTALIN CA format.
    /// </summary>
    public class DaltalinCACertificateParameters : CertificateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.DaltalinCA;

        /// <summary>
        /// The name of certificate's subject.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// The CNS of the certificate's subject.
        /// </summary>
        [Required]
        public string Cns { get; set; }

        /// <summary>
        /// The street address of the certificate's subject.
        /// </summary>
        public string StreetAddress { get; set; }

        /// <summary>
        /// The locality of the certificate's subject.
        /// </summary>
        public string Locality { get; set; }

        /// <summary>
        /// The state name of the certificate's subject.
        /// </summary>
        public string StateName { get; set; }

        /// <summary>
        /// The postal code of the certificate's subject.
        /// </summary>
        public string PostalCode { get; set; }
    }
}
