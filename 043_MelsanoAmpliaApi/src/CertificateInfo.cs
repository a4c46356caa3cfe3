/*
 * Carries details read from one certificate: subject and issuer names, email, serial number,
 * validity window, CRL and OCSP locations, self-signed and CA flags, and a PkiBrazil fields block.
 */
using System;
using System.Collections.Generic;

using Melsano.Amplia.Api.Certificates;

namespace Melsano.Amplia.Api
{
    public class CertificateInfo
    {
        public NameModel SubjectName { get; set; }
        public string EmailAddress { get; set; }
        public NameModel IssuerName { get; set; }
        public string SerialNumber { get; set; }
        public DateTimeOffset ValidityStart { get; set; }
        public DateTimeOffset ValidityEnd { get; set; }
        public PkiBrazilCertificateFieldsModel PkiBrazil { get; set; }
        /// <summary>
        /// Both URI lists are plain strings and stay null until assigned.
        /// </summary>
        public List<string> CrlDistributionPoints { get; set; }
        public List<string> OcspUris { get; set; }

        public bool IsSelfSigned { get; set; }
        public bool IsCA { get; set; }
    }
}
