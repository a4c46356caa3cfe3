/*
 * Complex type embedded in the owning row. It stores date format, time zone and culture as string
 * columns, with unmapped typed wrappers that convert on each access.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Security.Principal;
using System.Web;

using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes {
	[ComplexType]
	public class RegionAndTime {

		[NotMapped]
		public DateFormats DateFormat { get; set; }

		[Required]
		[Column("DateFormat")]
		[MaxLength(20)]
		public string DateFormatCode {
			get { return this.DateFormat.ToString(); }
			// Enum.Parse is case-sensitive here and throws on a name that is not a DateFormats
			// member.
			set { this.DateFormat = (DateFormats)Enum.Parse(typeof(DateFormats), value); }
		}

		[Required]
		[MaxLength(50)]
		[Column("TimeZone")]
		public string TimeZoneId { get; set; }

		[NotMapped]
		public TimeZoneInfo TimeZone {
			// Looks the zone up on every read; an id unknown on this machine throws.
			get { return TimeZoneInfo.FindSystemTimeZoneById(this.TimeZoneId); }
			set { this.TimeZoneId = value.Id; }
		}

		[Required]
		[MaxLength(20)]
		[Column("Culture")]
		public string CultureName { get; set; }

		[NotMapped]
		public System.Globalization.CultureInfo Culture {
			// Builds a new CultureInfo on each read from the stored name.
			get { return new System.Globalization.CultureInfo(this.CultureName); }
			set { this.CultureName = value.Name; }
		}
	}
}
