/*
 * Groups three lists of artifacts, for certificates, CRLs and OCSP responses. The constructor
 * creates each list empty, so callers can append to them without checking for null.
 */
using System.Collections.Generic;

namespace Melsano.Pki.Stores
{
    class DssStore
    {
        public List<DssArtifact<PKCertificate>> Certificates { get; set; }

        public List<DssArtifact<Crl>> Crls { get; set; }

        public List<DssArtifact<Ocsp>> Ocsps { get; set; }


        public DssStore()
        {
            Certificates = new List<DssArtifact<PKCertificate>>();
            Crls = new List<DssArtifact<Crl>>();
            Ocsps = new List<DssArtifact<Ocsp>>();
        }
    }
}
