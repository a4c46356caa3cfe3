/*
 * Holds one billing period of a subscription, or of the root when SubscriptionId is null. It keeps
 * a processing state, per-type transaction counts, liveness user counters and the period bounds.
 * Start and end are stored as a UTC DateTime plus an offset in minutes, so the original offset
 * survives a round trip. Several counters and the state code are concurrency checks, so competing
 * writers cannot silently overwrite each other. InvoiceExtensions tests whether an instant falls
 * inside the period.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Invoices;
using Melsano.Spa.Engine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Melsano.TelreTo.Site.Entities
{
    public class Invoice
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        public Guid? SubscriptionId { get; set; }

        public Subscription Subscription { get; set; }

        [NotMapped]
        public InvoiceProcessingStates ProcessingState { get; set; }

        /// <summary>
        /// With ConcurrencyCheck, EF Core puts the original value in the update's WHERE clause, so
        /// a concurrent state change makes SaveChanges fail instead of overwriting it. A blank or
        /// null code loads as Pending, and any other code is trimmed before decoding.
        /// </summary>
        [Required]
        [MaxLength(5)]
        [ConcurrencyCheck]
        public string ProcessingStateCode
        {
            get
            {
                return EnumEncoding.GetCode(ProcessingState);
            }
            set
            {
                ProcessingState = string.IsNullOrWhiteSpace(value) ? InvoiceProcessingStates.Pending : EnumEncoding.GetValue<InvoiceProcessingStates>(value.Trim());
            }
        }

        /// <summary>
        /// A missing SubscriptionId yields SubscriptionSpecifier.Root rather than null.
        /// </summary>
        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier
        {
            get
            {
                if (!SubscriptionId.HasValue)
                    return SubscriptionSpecifier.Root;
                return new SubscriptionSpecifier(SubscriptionId.Value);
            }
        }

        /// <summary>
        /// Writing 10:00 at +02:00 stores StartDateUtc 08:00 and StartDateOffsetMinutes 120.
        /// Reading takes 08:00 at offset zero and shifts it to +02:00, which gives 10:00 +02:00
        /// again.
        /// </summary>
        [NotMapped]
        public DateTimeOffset StartDate { get
            {
                return new DateTimeOffset(StartDateUtc, TimeSpan.Zero).ToOffset(StartDateOffset);
            } 
            set
            {
                StartDateOffsetMinutes = (int)value.Offset.TotalMinutes;
                StartDateUtc = value.UtcDateTime;
            }
        }

        [NotMapped]
        public TimeSpan StartDateOffset { get
            {
                return TimeSpan.FromMinutes(StartDateOffsetMinutes);
            }
        }

        public int StartDateOffsetMinutes { get; set; }

        public DateTime StartDateUtc { get; set; }

        [NotMapped]
        public DateTimeOffset EndDate { get
            {
                return new DateTimeOffset(EndDateUtc, TimeSpan.Zero).ToOffset(EndDateOffset);
            }
            set
            {
                EndDateOffsetMinutes = (int)value.Offset.TotalMinutes;
                EndDateUtc = value.UtcDateTime;
            }
        }

        [NotMapped]
        public TimeSpan EndDateOffset
        {
            get
            {
                return TimeSpan.FromMinutes(EndDateOffsetMinutes);
            }
        }

        public int EndDateOffsetMinutes { get; set; }

        public DateTime EndDateUtc { get; set; }

        /// <summary>
        /// Concurrency check, so two writers adding transactions at once cannot both succeed from
        /// the same original total.
        /// </summary>
        [ConcurrencyCheck]
        public int TotalTransactions { get; set; }

        public string TransactionCountsJson
        {
            // A null TransactionCounts is written as an empty JSON object, and each enum key is
            // written as its EnumEncoding code.
            get => JsonConvert.SerializeObject((TransactionCounts ?? new()).ToDictionary(t => EnumEncoding.GetCode(t.Key), t => t.Value));
            // Null JSON sets TransactionCounts to null instead of an empty map. Otherwise each
            // code key is decoded back into TransactionTypesV2.
            set => TransactionCounts = value is not null ? JsonConvert.DeserializeObject<Dictionary<string, int>>(value).ToDictionary(t => EnumEncoding.GetValue<TransactionTypesV2>(t.Key), t => t.Value) : null;
        }

        [NotMapped]
        public Dictionary<TransactionTypesV2, int> TransactionCounts { get; set; } = [];

        public bool WasReprocessed { get; set; }

        /// <summary>
        /// These two counters are concurrency checks as well, so concurrent updates to them fail
        /// rather than overwrite each other.
        /// </summary>
        [ConcurrencyCheck]
        public int? OneLiveness3dPerMonth { get; set; }
        [ConcurrencyCheck]
        public int? TwoOrMoreLiveness3dPerMonth { get; set; }
        public FaceTecLiveness3dMonthlyUsers FaceTecLiveness3dMonthlyUsers
        {
            get
            {
                // Returns null unless both counters are set, so a half-filled pair is never
                // returned.
                if (!OneLiveness3dPerMonth.HasValue || !TwoOrMoreLiveness3dPerMonth.HasValue)
                    return null;
                return new()
                {
                    OneLiveness3dPerMonth = OneLiveness3dPerMonth.Value,
                    TwoOrMoreLiveness3dPerMonth = TwoOrMoreLiveness3dPerMonth.Value,
                };
            }
        }

        public List<Transaction> Transactions { get; set; }
    }

    public static class InvoiceExtensions
    {
        public static bool IncludesDate(this Invoice invoice, DateTimeOffset date)
        {
            return IncludesDateUtc(invoice, date.UtcDateTime);
        }

        /// <summary>
        /// The period is half-open. A date equal to StartDateUtc is included and one equal to
        /// EndDateUtc is not, so two back-to-back invoices sharing a boundary never both include
        /// it.
        /// </summary>
        public static bool IncludesDateUtc(this Invoice invoice, DateTime dateUtc)
        {
            return invoice.StartDateUtc <= dateUtc && invoice.EndDateUtc > dateUtc;
        }
    }
}
