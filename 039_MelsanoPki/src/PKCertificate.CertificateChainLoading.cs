using BcAsn1X509 = Org.BouncyCastle.Asn1.X509;

#if NET45

using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

#else

using Melsano.Pki.DotNetCore;

#endif

using Org.BouncyCastle.Asn1;

namespace Melsano.Pki {
	public partial class PKCertificate : Certificate {
		private void loadBasicConstraintsInfo() {
			X509Extension extension;
			if (Extensions.TryGet(Oids.X509ExtensionBasicContraints, out extension)) {
				// decode value
				var constraints = BcAsn1X509.BasicConstraints.GetInstance(InternalUtil.ToAsn1Object(extension.ValueEncoded));

				lzIsCA = constraints.IsCA();

				if (constraints.PathLenConstraint == null) {
					lzPathLenConstraint.Value = null;
				} else {
					lzPathLenConstraint.Value = constraints.PathLenConstraint.IntValue;
				}

            } else {
				lzIsCA = false;
				lzPathLenConstraint.Value = null;
			}
        }
	}
}
