/*
 * Named security context with localized display names, a display order, signature permissions and
 * a set of allowed authentication types stored as one integer flags column. The displayed name
 * depends on the current thread's UI culture. Creation and update dates round-trip through UTC
 * columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading;
using Melsano.Signer.Api;
using Melsano.Spa.Api;

namespace Melsano.Signer.Site.Entities {
    public class SecurityContext {
        public Guid Id { get; set; }

        [Required]
        [MaxLength(100)]
        public string Name { get; set; } = null!;

        [MaxLength(100)]
        public string? EnglishName { get; set; }

        [MaxLength(100)]
        public string? PortugueseName { get; set; }

        [MaxLength(100)]
        public string? SpanishName { get; set; }

        /// <summary>
        /// Chooses by the two-letter language of the UI culture; for example, pt-BR gives "pt" and
        /// so PortugueseName. A null translation, or any language not listed, falls back to Name.
        /// An empty-string translation is returned as is, since ?? only replaces null.
        /// </summary>
        [NotMapped]
        public string LocalizedName => Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName switch {
            "pt" => PortugueseName ?? Name,
            "en" => EnglishName ?? Name,
            "es" => SpanishName ?? Name,
            _ => Name,
        };

        public int DisplayOrder { get; set; }

        public bool AllowDigitalSignature { get; set; }

        public bool AllowTelrivikSignature { get; set; }

        /// <summary>
        /// Holds no list at first (null!), so it must be loaded through AuthenticationTypesFlags or
        /// assigned before the flags getter reads it.
        /// </summary>
        [NotMapped]
        public IEnumerable<AuthenticationTypes> AuthenticationTypes { get; set; } = null!;

        public int AuthenticationTypesFlags {
            get => AuthenticationTypes.ToFlags();
            set => AuthenticationTypes = EnumFlags.ToList<AuthenticationTypes>(value);
        }

        public bool RequireLivenessOnSelfieAuthentication { get; set; }
        public bool RequireLivenessOnDatavalidAuthentication { get; set; }

        public Guid TrustArbitratorStorageId { get; set; }

        public bool IsDeleted { get; set; }

        [NotMapped] public DateTimeOffset CreationDate { get; set; }

        public DateTime CreationDateUtc {
            get => CreationDate.UtcDateTime;
            set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
        }

        [NotMapped] public DateTimeOffset UpdateDate { get; set; }

        public DateTime UpdateDateUtc {
            get => UpdateDate.UtcDateTime;
            set => UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
        }
    }
}
