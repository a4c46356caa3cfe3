/*
 * Serialized license identity made of a Guid id and a licensee string.
 */
using System;
using System.Runtime.Serialization;

namespace Melsano.Lapp.Api {
	[DataContract]
	class LicenseInfoModel {
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string Licensee { get; set; }
	}
}
