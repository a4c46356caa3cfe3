/*
 * Same three lookups as a certificate store, but returning encoded certificate bytes; subject
 * lookups yield a sequence.
 */
using System.Collections.Generic;
using System.Numerics;

namespace Melsano.Pki.Stores {
	public interface IUserCertificateStore {
		byte[] GetByIssuerAndSerialNumber(Name issuerName, BigInteger serialNumber);
		byte[] GetByKeyIdentifier(byte[] keyIdentifier);
		IEnumerable<byte[]> GetBySubjectName(Name subjectName);
	}
}
