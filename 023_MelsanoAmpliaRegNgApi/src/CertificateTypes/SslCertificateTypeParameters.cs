/*
 * Read-side SSL settings of a certificate type. They match the SSL request data, except that both
 * field modes are nullable and the three-character and country code checks are absent.
 */
using Melsano.Amplia.Api;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class SslCertificateTypeParameters
    {
        public List<KeyUsages> KeyUsages { get; set; }

        public List<ExtendedKeyUsages> ExtendedKeyUsages { get; set; }

        public bool IncludeComplianceStatement { get; set; }

        public QualifiedCertificateTypes? QualifiedType { get; set; }

        public int MaxAlternativeDnsNames { get; set; }

        public CertificateFieldModes? SerialNumberMode { get; set; }

        public CertificateFieldModes? EVCountryMode { get; set; }

        public string RegistrationSchemeIdentifier { get; set; }

        public string LegislationCountryCode { get; set; }
    }
}
