/*
 * Holds the three optional revocation fields and builds them either from collections or from a
 * decoded sequence. It encodes them back with explicit context tags 0, 1 and 2, so GetInstance and
 * ToAsn1Object form a decode and encode pair.
 */
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;

namespace Melsano.Pki.Asn1 {
	/// <summary>
	/// The RevocationValues attribute value of CAdES (ETSI TS 101 733 v2.2.1):
	/// SEQUENCE { crlVals [0] SEQUENCE OF CertificateList OPTIONAL, ocspVals [1] SEQUENCE OF
	/// BasicOCSPResponse OPTIONAL, otherRevVals [2] OtherRevVals OPTIONAL }. The CRLs and OCSP
	/// responses are kept as they were encoded.
	/// </summary>
	internal class RevocationValuesCades221 : Asn1Encodable {

		public Asn1Sequence CrlVals { get; private set; }

		public Asn1Sequence OcspVals { get; private set; }

		public Asn1Encodable OtherRevVals { get; private set; }

		public RevocationValuesCades221(IEnumerable<Asn1Encodable> crlVals, IEnumerable<Asn1Encodable> ocspVals, Asn1Encodable otherRevVals) {
			// A null collection leaves the field null, so it is omitted from the encoding, while
			// an empty collection yields an empty sequence that is still written.
			CrlVals = crlVals == null ? null : new DerSequence(crlVals.ToArray());
			OcspVals = ocspVals == null ? null : new DerSequence(ocspVals.ToArray());
			OtherRevVals = otherRevVals;
		}

		private RevocationValuesCades221(Asn1Sequence seq) {
			// Each element must be a tagged object; tags other than 0 to 2 are skipped, and a
			// repeated tag overwrites the earlier value.
			foreach (var element in seq) {
				var tagged = Asn1TaggedObject.GetInstance(element);
				switch (tagged.TagNo) {
					case 0: CrlVals = Asn1Sequence.GetInstance(tagged, true); break;
					case 1: OcspVals = Asn1Sequence.GetInstance(tagged, true); break;
					case 2: OtherRevVals = tagged.GetExplicitBaseObject(); break;
				}
			}
		}

		public Org.BouncyCastle.Asn1.X509.CertificateList[] GetCrlVals() {
			return CrlVals == null ? new Org.BouncyCastle.Asn1.X509.CertificateList[0] : CrlVals.Cast<Asn1Encodable>().Select(Org.BouncyCastle.Asn1.X509.CertificateList.GetInstance).ToArray();
		}

		public Asn1Encodable[] GetOcspVals() {
			// Unlike GetCrlVals, an absent field gives null here rather than an empty array.
			return OcspVals == null ? null : OcspVals.Cast<Asn1Encodable>().ToArray();
		}

		public static RevocationValuesCades221 GetInstance(object obj) {
			if (obj is RevocationValuesCades221) {
				return (RevocationValuesCades221)obj;
			}
			// An existing instance is returned as is; anything else is read as a sequence.
			return new RevocationValuesCades221(Asn1Sequence.GetInstance(obj));
		}

		public override Asn1Object ToAsn1Object() {
			var v = new Asn1EncodableVector();
			if (CrlVals != null) v.Add(new DerTaggedObject(true, 0, CrlVals));
			if (OcspVals != null) v.Add(new DerTaggedObject(true, 1, OcspVals));
			if (OtherRevVals != null) v.Add(new DerTaggedObject(true, 2, OtherRevVals));
			return new DerSequence(v);
		}
	}
}
