/*
 * Persists a security context with names in three languages, signature options and a set of
 * allowed authentication types. The name shown is picked by the current thread's UI culture. The
 * authentication types live in memory as a list but are stored as one integer of flags converted
 * through EnumFlags. Dates use the same UTC-column pattern as the other entities.
 */
using Melsano.Spa.Api;
using Melsano.Signer.Api;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Threading;
using UiApi = Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities
{
    /// <summary>
    /// A security context defines what it is considered minimal acceptable authentication for a specific document or workflow.
    /// </summary>
    public class SecurityContext
    {
        public Guid Id { set; get; }

        [Required]
        [MaxLength(100)]
        public string Name { set; get; }

        [MaxLength(100)]
        public string EnglishName { set; get; }

        [MaxLength(100)]
        public string PortugueseName { set; get; }

        [MaxLength(100)]
        public string SpanishName { set; get; }

        [NotMapped]
        public string LocalizedName
        {
            get
            {
                // Only the two-letter language of the current UI culture is used, so pt-BR and
                // pt-PT both pick PortugueseName. A null translation falls back to Name, but an
                // empty string is returned as it is, and any other language gets Name.
                switch (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "pt":
                        return PortugueseName ?? Name;
                    case "en":
                        return EnglishName ?? Name;
                    case "es":
                        return SpanishName ?? Name;
                    default:
                        return Name;
                }
            }
        }

        public int DisplayOrder { set; get; }

        public bool AllowDigitalSignature { set; get; }
        public bool AllowTelrivikSignature { set; get; }

        [NotMapped]
        public IEnumerable<AuthenticationTypes> AuthenticationTypes { get; set; }

        public int AuthenticationTypesFlags
        {
            // Setting the flags replaces AuthenticationTypes with the list decoded from them, so
            // the list and the column hold one value. Reading recomputes the flags from whatever
            // list is currently set.
            set => AuthenticationTypes = EnumFlags.ToList<UiApi.AuthenticationTypes>(value);
            get => EnumFlags.ToFlags(AuthenticationTypes);
        }

        public bool RequireLivenessOnSelfieAuthentication { get; set; }

        public bool RequireLivenessOnDatavalidAuthentication { set; get; }

        /// <summary>
        /// Gets or sets the storage id for the trust arbitrator version identifiers <see cref="Melsano.Commons.TrustArbitrator.TrustVersionIdentifiersSearchResult"/>.
        /// </summary>
        public Guid TrustArbitratorStorageId { set; get; }

        /// <summary>
        /// Kept as a flag on the row; nothing in this class filters out deleted contexts.
        /// </summary>
        public bool IsDeleted { set; get; }

        [NotMapped]
        public DateTimeOffset CreationDate { set; get; }
        /// <summary>
        /// Get or sets a date/time value in UTC.
        /// </summary>
        public DateTime CreationDateUtc
        {
            set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
            get => CreationDate.UtcDateTime;
        }

        [NotMapped]
        public DateTimeOffset UpdateDate { set; get; }
        /// <summary>
        /// Get or sets a date/time value in UTC.
        /// </summary>
        public DateTime UpdateDateUtc
        {
            set => UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
            get => UpdateDate.UtcDateTime;
        }
    }
}
