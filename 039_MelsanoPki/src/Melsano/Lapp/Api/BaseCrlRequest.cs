/*
 * CRL query data holding the issuer name bytes as Base64 text, an issued-before time as text and a
 * URI; the Data properties convert these to and from bytes and DateTimeOffset.
 */
using System;
using System.Runtime.Serialization;

namespace Melsano.Lapp.Api {

	[DataContract]
	class BaseCrlRequest : BaseLappRequest {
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
		public string IssuedBefore { get; set; }

		public DateTimeOffset DataIssuedBefore {
			get {
				return DateFromJson(IssuedBefore);
			}
			set {
				IssuedBefore = ToJson(value);
			}
		}

		[DataMember]
		public Uri Uri { get; set; }
	}
}
