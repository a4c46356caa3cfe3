/*
 * Request with a key identifier stored as Base64 text; DataKeyIdentifier reads and writes it as
 * bytes.
 */
using System.Runtime.Serialization;

namespace Melsano.Lapp.Api {
	[DataContract]
	class CertificateByKeyIdRequest : BaseLappRequest {
		[DataMember]
		public string KeyIdentifier { get; set; }

		public byte[] DataKeyIdentifier {
			get {
				return BytesFromJson(KeyIdentifier);
			}
			set {
				KeyIdentifier = ToJson(value);
			}
		}
	}
}
