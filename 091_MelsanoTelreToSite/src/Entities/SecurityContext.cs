/*
 * Describes a named security context: its items, optional extra standard arbitrators, an optional
 * timestamp tier and a flag for ignoring unknown revocation status. It belongs either to a
 * subscription or to the root specifier, and the Type property classifies it from that and from
 * whether its Id is one of the standard ones. Deletion is marked by DateDeleted rather than by a
 * flag column.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
    public class SecurityContext
    {
        [Key]
        public Guid Id { get; set; }

        /// <summary>
        /// Built from the nullable column through SubscriptionSpecifier.FromDbSubscriptionId, which
        /// Type relies on to tell root contexts from subscription-owned ones.
        /// </summary>
        public SubscriptionSpecifier SubscriptionSpecifier => SubscriptionSpecifier.FromDbSubscriptionId(SubscriptionId);
        public Guid? SubscriptionId { get; set; }
        public Subscription Subscription { get; set; }

        [Required]
        [MaxLength(100)]
        public string Name { get; set; }

        [NotMapped]
        public DateTimeOffset DateCreated { get; set; }

        public DateTime DateCreatedUtc
        {
            get => DateCreated.UtcDateTime;
            set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero);
        }

        [NotMapped]
        public DateTimeOffset? DateDeleted { get; set; }

        public DateTime? DateDeletedUtc
        {
            get => DateDeleted?.UtcDateTime;
            // A null column loads as a null DateDeleted, and any value is read as UTC.
            set => DateDeleted = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        [NotMapped]
        public bool IsDeleted => DateDeletedUtc.HasValue;

        public List<SecurityContextItem> Items { get; set; }

        public StandardTrustedArbitrators AdditionalStandardArbitrators { get; set; }

        public Guid? TimestampTierId { get; set; }
        public TimestampTier TimestampTier { get; set; }

        public bool IgnoreRevocationStatusUnknown { get; set; }

        [NotMapped]
        public SecurityContextTypes Type {
            get
            {
                // The checks run in order. A non-root subscription gives Subscription even if the
                // Id is standard. Among root contexts, a standard Id gives Standard and any other
                // Id gives Custom.
                if (!SubscriptionSpecifier.IsRoot)
                    return SecurityContextTypes.Subscription;
                if (StandardSecurityContexts.IsStandard(Id))
                    return SecurityContextTypes.Standard;
                return SecurityContextTypes.Custom;
            }
        }

        [NotMapped]
        public bool IsStandard => StandardSecurityContexts.IsStandard(Id);
        /// <summary>
        /// Resolves the arbitrator from Id through Util, independent of
        /// AdditionalStandardArbitrators.
        /// </summary>
        public StandardTrustedArbitrators GetStandardArbitrator()
        {
            return Util.GetStandardSecurityContextArbitrator(Id);
        }
    }
}
