/*
 * Request whose only serialized member of its own is a URI.
 */
using System;
using System.Runtime.Serialization;

namespace Melsano.Lapp.Api {

	[DataContract]
	class DownloadRequest : BaseLappRequest {
		[DataMember]
		public Uri Uri { get; set; }
	}
}
