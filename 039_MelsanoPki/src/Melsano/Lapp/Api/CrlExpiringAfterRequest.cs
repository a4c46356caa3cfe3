/*
 * CRL request adding an expiring-after time, stored as text and read or set through
 * DataExpiringAfter.
 */
using System;
using System.Runtime.Serialization;

namespace Melsano.Lapp.Api {

	[DataContract]
	class CrlExpiringAfterRequest : BaseCrlRequest {
		[DataMember]
		public string ExpiringAfter { get; set; }

		public DateTimeOffset DataExpiringAfter {
			get {
				return DateFromJson(ExpiringAfter);
			}
			set {
				ExpiringAfter = ToJson(value);
			}
		}
	}
}
