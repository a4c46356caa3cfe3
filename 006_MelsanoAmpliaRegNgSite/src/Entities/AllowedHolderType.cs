/*
 * Links a holder type to a certificate type, keeping each as both an id and a reference, plus an
 * integer Position.
 */
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Entities {
    public class AllowedHolderType {
        public Guid Id { get; set; }

        public Guid HolderTypeId { get; set; }
        public HolderType HolderType { get; set; }

        public Guid CertificateTypeId { get; set; }
        public CertificateType CertificateType { get; set; }

        public int Position { get; set; }
    }
}
