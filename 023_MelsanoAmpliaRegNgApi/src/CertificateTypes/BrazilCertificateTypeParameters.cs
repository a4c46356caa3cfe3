/*
 * Read-side Brazil settings of a certificate type. They mirror the Brazil parameters request data
 * but name the type field BrazilType and carry no validation limits.
 */
using Melsano.AmpliaRegNg.Api.Orders;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class BrazilCertificateTypeParameters
    {
        public PkiBrazilCertificateTypes BrazilType { get; set; }

        public bool AppendIdentifierToCommonName { get; set; }

        public string DNOrganization { get; set; }

        public List<BrazilOrganizationalUnitFieldModel> OrganizationalUnits { get; set; }

        public bool AppendLocality { get; set; }

        public AppendStateNameTypes AppendStateNameType { get; set; }
    }
}
