/*
 * Brazil pre-approved parameters fix Format to BrazilianIcpPFCertificate. They require a Cpf of at
 * most 11 characters that passes the Cpf check, and a name of up to 200 characters.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CreatePreApprovedOrderBrazilParameters : CreatePreApprovedOrderParameters {
        public override CertificateFormats Format => CertificateFormats.BrazilianIcpPFCertificate;

        [Required]
        [MaxLength(11)]
        [Cpf]
        public string Cpf { get; set; }
        [Required]
        [MaxLength(200)]
        public string Name { get; set; }
        
        [MaxLength(100)]
        public string Annotation { get; set; }
    }
}
