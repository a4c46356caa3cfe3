/*
 * Declares the database indexes for signature sessions, each keyed on the mapped column properties
 * (UTC dates, status code, subscription ID) rather than their unmapped counterparts, with the
 * inline comments naming the query each index serves.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melsano.TelreTo.Site.Entities
{
    public class SignatureSessionEntityTypeConfiguration : IEntityTypeConfiguration<SignatureSession>
    {
        /// <summary>
        /// Key order within each composite index matters, since an index helps queries that filter
        /// on a leading prefix of its keys; reordering StatusCode and DateCreatedUtc, for instance,
        /// would change which searches it serves.
        /// </summary>
        public void Configure(EntityTypeBuilder<SignatureSession> builder)
        {
            // Default listing from control panel
            builder.HasIndex(ss => new
            {
                ss.DateCreatedUtc,
                ss.DateCompletedUtc
            });

            // Search by status
            builder.HasIndex(ss => new
            {
                ss.StatusCode,
                ss.DateCreatedUtc
            });

            // Search by subscription ID
            builder.HasIndex(ss => new
            {
                ss.SubscriptionId
            });

            // Listing by subscription
            builder.HasIndex(ss => new
            {
                ss.SubscriptionId,
                ss.DateCreatedUtc
            });

            // Listing by subscription, search by status
            builder.HasIndex(ss => new
            {
                ss.SubscriptionId,
                ss.StatusCode,
                ss.DateCreatedUtc
            });

            // Indexes for 'expired' queries
            builder.HasIndex(ss => new
            {
                ss.DateCompletedUtc,
                ss.DateSignaturesStartedUtc
            });
        }
    }
}
