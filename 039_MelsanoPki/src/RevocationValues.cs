using System.Collections.Generic;

namespace Melsano.Pki {
	/// <summary>
	/// The revocation values (CRLs and OCSP responses) stored in a signature.
	/// </summary>
	public class RevocationValues {

		public List<Crl> Crls { get; internal set; }

		public List<Ocsp> Ocsps { get; internal set; }

		/// <summary>
		/// Decodes a CAdES RevocationValues attribute value.
		/// </summary>
		internal static RevocationValues GetInstance(byte[] der) {
			var values = new RevocationValues();
			var asn1 = Melsano.Pki.Asn1.RevocationValuesCades221.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(der));
			if (asn1.CrlVals != null) {
				foreach (var crl in asn1.CrlVals) {
					values.Crls.Add(Crl.GetInstance(crl.ToAsn1Object()));
				}
			}
			if (asn1.OcspVals != null) {
				foreach (var ocsp in asn1.OcspVals) {
					values.Ocsps.Add(Ocsp.GetInstance(Org.BouncyCastle.Asn1.Ocsp.BasicOcspResponse.GetInstance(ocsp)));
				}
			}
			return values;
		}

		internal RevocationValues() {
			Crls = new List<Crl>();
			Ocsps = new List<Ocsp>();
		}
	}
}
