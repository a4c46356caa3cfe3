using System.Collections.Generic;
using System.Numerics;

namespace Melsano.Pki.Stores {
	/// <summary>
	/// A certificate store that holds nothing. Passed where a store is asked for, it stops the core
	/// store from being linked in (see CoreCertificateStore.GetCoreOrLinkedWithCore).
	/// </summary>
	public class VoidCertificateStore : ICertificateStore {

		public static readonly VoidCertificateStore Instance = new VoidCertificateStore();

		public PKCertificate GetCertificate(Name issuerName, BigInteger serialNumber) {
			return null;
		}

		public PKCertificate GetCertificate(byte[] keyIdentifier) {
			return null;
		}

		public List<PKCertificate> GetCertificates(Name subjectName) {
			return new List<PKCertificate>();
		}
	}
}
