using System;
using BcAsn1 = Org.BouncyCastle.Asn1;
using BcAsn1X509 = Org.BouncyCastle.Asn1.X509;


#if NETSTANDARD
#endif

namespace Melsano.Pki {
    public partial class PKCertificate {

		/// <summary>
		/// Decodes a PKCertificate from byte encoding.
		/// </summary>
		/// <param name="encoded">Certificate encoded in PEM (Base 64) or DER (Bynary) format</param>
		private void tryDecode(byte[] encoded) {
			try {
				var asn1Object = InternalUtil.ReadPemOrBer(encoded, PemObjects.PKCertificate);
				this.value = BcAsn1X509.X509CertificateStructure.GetInstance(asn1Object);
			} catch (Exception ex) {
				throw new FormatException(Strings.Exceptions.CertificateContentInvalid, ex);
			}

		}

	}
}
