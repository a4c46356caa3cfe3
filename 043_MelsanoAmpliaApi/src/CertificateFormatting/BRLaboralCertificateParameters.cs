using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Individual certificate parameters in BR-Laboral format.
    /// </summary>
    public class BRLaboralCertificateParameters : PkiBrazilCertificateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.BRLaboral;

        /// <summary>
        /// The certificate's ESocial (eSocial) identifier (Required)
        /// </summary>
        [Required]
        public string ESocial { get; set; }

        /// <summary>
        /// The certificate's mother's name (Required).
        /// </summary>
        [Required]
        public string NomeMae { get; set; }

        /// <summary>
        /// Observation (only on Associated certificates) to serve as an additional subject name field in LDAP directories.
        /// </summary>
        public string Obs { get; set; }

        /// <summary>
        /// Whether to normalize the mother's name in the certificate. If unspecified, defers to the default from the template.
        /// </summary>
        public bool? NormalizeNomeMae { get; set; }
    }
}
