/*
 * SSL settings submitted with a certificate type request: key usages, compliance and qualified
 * type options, a DNS name limit, two field modes, a scheme identifier and a country code.
 */
using Melsano.Amplia.Api;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class CertificateTypeSslParametersData
    {
        public List<KeyUsages> KeyUsages { get; set; }

        public List<ExtendedKeyUsages> ExtendedKeyUsages { get; set; }

        public bool IncludeComplianceStatement { get; set; }

        public QualifiedCertificateTypes? QualifiedType { get; set; }

        public int MaxAlternativeDnsNames { get; set; }

        public CertificateFieldModes SerialNumberMode { get; set; }
        
        public CertificateFieldModes EVCountryMode { get; set; }

        /// <summary>
        /// MinLength and MaxLength together require exactly three characters, so "ABC" passes, "AB"
        /// fails and null passes.
        /// </summary>
        [MinLength(3)]
        [MaxLength(3)]
        public string RegistrationSchemeIdentifier { get; set; }

        [CountryCode]
        public string LegislationCountryCode { get; set; }
    }
}
