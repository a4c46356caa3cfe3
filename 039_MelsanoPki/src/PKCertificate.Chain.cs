using System;
using System.Collections.Generic;
using System.Linq;

#if NET45

using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

#else

using Melsano.Pki.DotNetCore;

#endif


namespace Melsano.Pki {
	public partial class PKCertificate : Certificate {
		/// <summary>
		/// Indicates whether this is the final CA in the certificate chain (no more CA certificates below this)
		/// </summary>
		public bool IsFinalCA() => IsFinalCA(0);

		internal bool IsFinalCA(int partialPathLen) {
			if (!IsCA) {
				throw new InvalidOperationException($"{nameof(PKCertificate.IsFinalCA)} can only be called on CA certificates: {SubjectDisplayName} is not a CA certificate");
			}
			if (PathLenConstraint.HasValue) {
				if (PathLenConstraint.Value > partialPathLen) {
					return false;
				} else if (PathLenConstraint.Value == partialPathLen) {
					return true;
				} else {
					throw new CertificateChainException("BasicConstraints.pathLen of certificate chain has been exceeded");
				}
			} else if (IsSelfSigned) {
				return false;
			}

			return Issuer.IsFinalCA(partialPathLen + 1);
		}

		/// <summary>
		/// Gets the certificate chain.
		/// </summary>
		public new List<PKCertificate> GetCertificateChain() {
			return base.GetCertificateChain().Cast<PKCertificate>().ToList();
		}
	}
}
