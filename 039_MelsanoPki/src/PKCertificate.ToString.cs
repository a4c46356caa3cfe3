using System.Text;

#if NET45

using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

#else

using Melsano.Pki.DotNetCore;

#endif

using BcAsn1 = Org.BouncyCastle.Asn1;
using BcAsn1X509 = Org.BouncyCastle.Asn1.X509;

namespace Melsano.Pki {
    public partial class PKCertificate : Certificate {
		/// <summary>
		/// Getst ther ASN1 object for this object
		/// </summary>
		/// <returns>The ASN1 object</returns>
		internal override BcAsn1.Asn1Encodable GetAsn1Object() {
			return value;
		}

		#region ToString

		/// <summary>
		/// Returns a description of the certificate and its issuers.
		/// </summary>
		public override string ToString() {
			return toString(0);
		}

		private string toString(int offset) {
			var ret = new StringBuilder();

			var paddingStr = string.Empty;
			if (offset > 0) {
				paddingStr = new string(' ', offset);
				ret.AppendLine();
			}

			ret.AppendLine(paddingStr + Language.GetString(CertificateMessageKeys.Subject, SubjectDisplayName));
			ret.AppendLine(paddingStr + Language.GetString(CertificateMessageKeys.Expires, ValidityEnd));

			if (IssuerFound) {
				ret.AppendLine(paddingStr + Language.GetString(CertificateMessageKeys.Issuer, Issuer.toString(offset + 3)));
			} else {
				ret.AppendLine(paddingStr + Language.GetString(CertificateMessageKeys.Issuer, IssuerDisplayName));
			}

			return ret.ToString();

		}

		#endregion
	}
}
