/*
 * Records an event on an order, optionally tied to a user, with a description and optional unlock
 * and action reasons. Each enum is held in an unmapped property and stored through a code property
 * of up to three characters that converts on every access. The timestamp is stored as UTC.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    public class OrderEvent
    {
        public Guid Id { get; set; }

        public Guid OrderId { get; set; }
        public Order Order { get; set; }

        /// <summary>
        /// Nullable, so an order event can exist with no user.
        /// </summary>
        public Guid? UserId { get; set; }
        public User User { get; set; }

        [NotMapped]
        public DateTimeOffset Date { get; set; }

        public DateTime DateUtc
        {
            get { return Date.UtcDateTime; }
            set { Date = new DateTimeOffset(value, TimeSpan.Zero); }
        }

        [NotMapped]
        public OrderEventTypes Type { get; set; }

        [Required]
        [MaxLength(3)]
        public string TypeCode
        {
            get { return EnumEncoding.GetCode(Type); }
            set { Type = EnumEncoding.GetValue<OrderEventTypes>(value); }
        }

        [MaxLength(500)]
        public string Description { get; set; }

        [NotMapped]
        public OrderUnlockReasons? UnlockReason { get; set; }

        /// <summary>
        /// A null UnlockReason stores a null code, and a null code clears UnlockReason, so this
        /// column is optional, unlike TypeCode.
        /// </summary>
        [MaxLength(3)]
        public string UnlockReasonCode {
            get { return UnlockReason == null ? null : EnumEncoding.GetCode(UnlockReason.Value); }
            set { UnlockReason = value == null ? null : (OrderUnlockReasons?)EnumEncoding.GetValue<OrderUnlockReasons>(value); }
        }

        [NotMapped]
        public OrderActionReasons? ActionReason { get; set; }

        [MaxLength(3)]
        public string ActionReasonCode
        {
            // Uses the same null mapping as UnlockReasonCode.
            get { return ActionReason == null ? null : EnumEncoding.GetCode(ActionReason.Value); }
            set { ActionReason = value == null ? null : EnumEncoding.GetValue<OrderActionReasons>(value); }
        }
    }
}
