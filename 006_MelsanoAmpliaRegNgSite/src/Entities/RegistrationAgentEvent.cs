/*
 * Records an event on a registration agent by a user with an optional reason. The enum Type and
 * the Date with its offset stay unmapped and are persisted as the code string TypeCode and the UTC
 * value DateUtc, which convert on each get and set.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    public class RegistrationAgentEvent
    {
        public Guid Id { get; set; }

        public Guid UserId { get; set; }
        public User User { get; set; }

        public Guid RegistrationAgentId { get; set; }
        public RegistrationAgent RegistrationAgent { get; set; }

        [MaxLength(300)]
        public string Reason { get; set; }

        [NotMapped]
        public RegistrationAgentEventTypes Type { get; set; }

        [Required]
        [MaxLength(3)]
        public string TypeCode
        {
            get { return EnumEncoding.GetCode(Type); }
            set { Type = EnumEncoding.GetValue<RegistrationAgentEventTypes>(value); }
        }

        [NotMapped]
        public DateTimeOffset Date { get; set; }

        public DateTime DateUtc
        {
            get { return Date.UtcDateTime; }
            // The stored value is read back as UTC with a zero offset.
            set { Date = new DateTimeOffset(value, TimeSpan.Zero); }
        }
    }
}
