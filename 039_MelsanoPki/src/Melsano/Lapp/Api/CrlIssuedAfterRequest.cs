/*
 * CRL request adding an issued-after time, stored as text and read or set through DataIssuedAfter.
 */
using System;
using System.Runtime.Serialization;

namespace Melsano.Lapp.Api {

	[DataContract]
	class CrlIssuedAfterRequest : BaseCrlRequest {
		[DataMember]
		public string IssuedAfter { get; set; }
		public DateTimeOffset DataIssuedAfter {
			get {
				return DateFromJson(IssuedAfter);
			}
			set {
				IssuedAfter = ToJson(value);
			}
		}
	}
}
