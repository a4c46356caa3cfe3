/*
 * Records an action a user takes on a subscription, with an optional reason. Type and Date live
 * only in memory and reach the database as TypeCode and DateUtc, converted on every access.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    public class SubscriptionAction
    {
        public Guid Id { get; set; }

        public Guid UserId { get; set; }
        public User User { get; set; }

        public Guid SubscriptionId { get; set; }
        public Subscription Subscription { get; set; }

        [MaxLength(300)]
        public string Reason { get; set; }

        [NotMapped]
        public SubscriptionActionTypes Type { get; set; }

        [Required]
        [MaxLength(3)]
        public string TypeCode
        {
            get { return EnumEncoding.GetCode(Type); }
            set { Type = EnumEncoding.GetValue<SubscriptionActionTypes>(value); }
        }

        [NotMapped]
        public DateTimeOffset Date { get; set; }

        public DateTime DateUtc
        {
            get { return Date.UtcDateTime; }
            // A value whose Kind is Local makes this constructor throw unless the local offset is
            // zero. Utc and Unspecified values are taken as UTC.
            set { Date = new DateTimeOffset(value, TimeSpan.Zero); }
        }
    }
}
