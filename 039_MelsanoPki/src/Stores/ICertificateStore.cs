/*
 * Looks up certificates by issuer and serial, by key identifier, or all matching a subject name.
 */
using System.Collections.Generic;
using System.Numerics;

namespace Melsano.Pki.Stores {
	public interface ICertificateStore {
		PKCertificate GetCertificate(Name issuerName, BigInteger serialNumber);
		PKCertificate GetCertificate(byte[] keyIdentifier);
		List<PKCertificate> GetCertificates(Name subjectName);
	}
}
