/*
 * Paraguay pre-approved parameters fix Format to BrazilianPfParaguayStandard. They require an
 * identification, its document type, given names and surnames, while the organization details are
 * optional.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CreatePreApprovedOrderParaguayParameters : CreatePreApprovedOrderParameters {
        public override CertificateFormats Format => CertificateFormats.BrazilianPfParaguayStandard;

        /// <summary>
        /// The pattern has no anchors, but RegularExpressionAttribute still accepts only a match
        /// spanning the whole value. So "1234567" passes and "123-45" fails. Unlike
        /// ParaguayOrderCreateParameters, ñ and Ñ are rejected.
        /// </summary>
        [Required]
        [MaxLength(20)]
        [RegularExpression(@"[0-9a-zA-Z]*")]
        public string Identification { get; set; }
        [RequiredNonDefault]
        public ParaguayDocumentTypes IdentificationType { get; set; }
        [Required]
        [MaxLength(100)]
        public string GivenNames { get; set; }
        [Required]
        [MaxLength(100)]
        public string Surnames { get; set; }
        [MaxLength(200)]
        public string OrganizationName { get; set; }
        [MaxLength(100)]
        public string OrganizationUnit { get; set; }
        [MaxLength(200)]
        public string Application { get; set; }
        [MaxLength(100)]
        public string OrganizationTitle { get; set; }
        [ParaguayRuc]
        public string OrganizationRuc { get; set; }
    }
}
