/*
 * Describes one entry of a security context: a certificate, a single-character type code and an
 * optional TSL address.
 */
using Melsano.TelreTo.Api;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
    public class SecurityContextItem
    {
        [Key]
        public Guid Id { get; set; }

        public Guid SecurityContextId { get; set; }
        public SecurityContext SecurityContext { get; set; }

        [NotMapped]
        public SecurityContextItemTypes Type { get; set; }

        [Required]
        [MaxLength(1)]
        public string TypeCode
        {
            get
            {
                // Encoded with LegacyEnumEncoding, not EnumEncoding, in a one-character column.
                return LegacyEnumEncoding.GetCode(Type);
            }
            set
            {
                Type = LegacyEnumEncoding.GetValue<SecurityContextItemTypes>(value);
            }
        }

        public Guid CertificateId { get; set; }
        public Certificate Certificate { get; set; }

        [MaxLength(200)]
        public string TslUrl { get; set; }

        [NotMapped]
        public Uri TslUri
        {
            // Null maps to null both ways. Writing stores the AbsoluteUri, and reading parses the
            // stored string, which throws if it is not an absolute URI.
            get => TslUrl is null ? null : new Uri(TslUrl);
            set => TslUrl = value?.AbsoluteUri;
        }
    }
}
