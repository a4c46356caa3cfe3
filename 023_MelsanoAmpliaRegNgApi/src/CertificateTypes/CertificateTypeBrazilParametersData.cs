/*
 * Brazil settings submitted with a certificate type request: a required non-default Brazil type,
 * common name and locality switches, an organization of up to 200 characters and a state name
 * mode.
 */
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.DataAnnotations;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class CertificateTypeBrazilParametersData
    {
        [RequiredNonDefault]
        public PkiBrazilCertificateTypes Type { get; set; }

        public bool AppendIdentifierToCommonName { get; set; }

        [MaxLength(200)]
        public string DNOrganization { get; set; }

        /// <summary>
        /// Caps the list at 20 units, and a null list passes.
        /// </summary>
        [MaxLength(20)]
        public List<BrazilOrganizationalUnitFieldModel> OrganizationalUnits { get; set; }

        public bool AppendLocality { get; set; }

        public AppendStateNameTypes AppendStateNameType { get; set; }
    }
}
