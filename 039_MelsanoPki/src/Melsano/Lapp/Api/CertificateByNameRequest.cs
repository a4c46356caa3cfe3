/*
 * Request with subject name bytes stored as Base64 text; DataSubjectX509NameDer reads and writes
 * them as bytes.
 */
using System.Runtime.Serialization;

namespace Melsano.Lapp.Api {
	[DataContract]
	class CertificateByNameRequest : BaseLappRequest {
		[DataMember]
		public string SubjectX509NameDer { get; set; }

		public byte[] DataSubjectX509NameDer {
			get {
				return BytesFromJson(SubjectX509NameDer);
			}
			set {
				SubjectX509NameDer = ToJson(value);
			}
		}
	}
}
