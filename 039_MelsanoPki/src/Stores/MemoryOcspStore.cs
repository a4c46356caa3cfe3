/*
 * Serves OCSP responses from a fixed collection. Get converts the certificate's issuer and serial
 * number to BouncyCastle types. It returns the first response that matches both and whose
 * ThisUpdate plus PkiConfig.OcspDateTimeThreshold is not before clockTime, or null if there is
 * none.
 */
using Org.BouncyCastle.Asn1.X509;
using System;
using System.Collections.Generic;
using System.Linq;
using BC = Org.BouncyCastle;

namespace Melsano.Pki.Stores
{
    class MemoryOcspStore : IOcspStore
    {
        public IEnumerable<Ocsp> Ocsps { get; private set; }


        public MemoryOcspStore(IEnumerable<Ocsp> ocsps)
        {
            Ocsps = ocsps;
        }


        public MemoryOcspStore()
        {
            Ocsps = new List<Ocsp>();
        }


        public Ocsp Get(Certificate certificate, DateTimeOffset clockTime)
        {
            var bcCertificate = X509CertificateStructure.GetInstance(certificate.Issuer.GetAsn1Object());
            var bcIssuer = new BC.X509.X509Certificate(bcCertificate);
            var bcSerialnumber = certificate.SerialNumber.ToBCBigInteger();

            return Ocsps.FirstOrDefault(x => 
                x.CertificateId.SerialNumber.Equals(bcSerialnumber) &&
                clockTime <= x.ThisUpdate + PkiConfig.OcspDateTimeThreshold &&
                x.CertificateId.MatchesIssuer(bcIssuer));
        }
    }
}
