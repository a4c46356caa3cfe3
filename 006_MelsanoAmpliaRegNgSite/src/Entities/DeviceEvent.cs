/*
 * Records a device event by a user with an optional reason. Type and Date are unmapped, and
 * TypeCode and DateUtc are the stored forms that convert to and from them on every get and set.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    public class DeviceEvent
    {
        public Guid Id { get; set; }

        public Guid UserId { get; set; }
        public User User { get; set; }

        public Guid DeviceId { get; set; }
        public Device Device { get; set; }

        [MaxLength(300)]
        public string Reason { get; set; }

        [NotMapped]
        public DeviceEventTypes Type { get; set; }

        [Required]
        [MaxLength(3)]
        public string TypeCode
        {
            get { return EnumEncoding.GetCode(Type); }
            set { Type = EnumEncoding.GetValue<DeviceEventTypes>(value); }
        }

        [NotMapped]
        public DateTimeOffset Date { get; set; }

        public DateTime DateUtc
        {
            get { return Date.UtcDateTime; }
            // The offset is dropped: a Date of 10:00 +02:00 is stored as 08:00 and reads back as
            // 08:00 +00:00.
            set { Date = new DateTimeOffset(value, TimeSpan.Zero); }
        }
    }
}
