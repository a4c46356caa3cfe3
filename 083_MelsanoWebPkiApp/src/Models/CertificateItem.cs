/*
 * Flat view data for one certificate, bound by name from the details page.
 */
using System;

namespace Melsano.WebPkiApp.Models
{
    /// <summary>
    /// A phone certificate as the certificate pages show it (filled by Extensions.ToViewModel).
    /// </summary>
    public class CertificateItem
    {
        /// <summary>
        /// The certificate pages show no thumbprint; it is kept so an item can be matched back to
        /// its certificate.
        /// </summary>
        public byte[] Thumbprint { get; set; }
        public string SubjectDisplayName { get; set; }
        public string SubjectName { get; set; }
        public string IssuerDisplayName { get; set; }
        public string IssuerName { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// The details page binds Validity.DateTime for the expiration row, and that row is never
        /// hidden.
        /// </summary>
        public DateTimeOffset Validity { get; set; }
        public string ValidityShortDate { get; set; }
        /// <summary>
        /// Drives the red expired banner at the top of the details page.
        /// </summary>
        public bool IsExpired { get; set; }
        /// <summary>
        /// Each identifier row on the details page hides itself when its string is null or empty.
        /// </summary>
        public string PkiBrazilCnpj { get; set; }
        public string PkiBrazilCpf { get; set; }
        public string PkiBrazilOab { get; set; }
        public string PkiBrazilResponsavel { get; set; }
        public string PkiBrazilRg { get; set; }
        public string PkiSouthAmericaRuc { get; set; }
        public string PkiSouthAmericaCI { get; set; }
        public string PkiArgentinaCuil { get; set; }
        public string PkiArgentinaCuit { get; set; }
    }
}
