/*
 * Request pairing issuer name bytes, stored as Base64 text, with a serial number kept as plain
 * text.
 */
using System.Runtime.Serialization;

namespace Melsano.Lapp.Api {
	[DataContract]
	class CertificateByNameAndSNRequest : BaseLappRequest {
		[DataMember]
		public string IssuerX509NameDer { get; set; }

		public byte[] DataIssuerX509NameDer {
			get {
				return BytesFromJson(IssuerX509NameDer);
			}
			set {
				IssuerX509NameDer = ToJson(value);
			}
		}

		[DataMember]
		public string SerialNumber { get; set; }
	}
}
