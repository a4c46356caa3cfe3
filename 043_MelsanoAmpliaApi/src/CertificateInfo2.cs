/*
 * Holds the same certificate details as CertificateInfo, but without the PkiBrazil block: names,
 * email, serial number, validity window, CRL and OCSP locations, and the self-signed and CA flags.
 */
using System;
using System.Collections.Generic;

using Melsano.Amplia.Api.Certificates;

namespace Melsano.Amplia.Api
{
    public class CertificateInfo2
    {
        public NameModel SubjectName { get; set; }
        public string EmailAddress { get; set; }
        public NameModel IssuerName { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// Both validity bounds are DateTimeOffset, so each keeps its own UTC offset.
        /// </summary>
        public DateTimeOffset ValidityStart { get; set; }
        public DateTimeOffset ValidityEnd { get; set; }
        public List<string> CrlDistributionPoints { get; set; }
        public List<string> OcspUris { get; set; }

        public bool IsSelfSigned { get; set; }
        public bool IsCA { get; set; }
    }
}
