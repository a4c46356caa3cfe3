/*
 * Outcomes of checking PKCS#12 content; Good is the default value, zero.
 */
namespace Melsano.WebPkiCore {
	public enum Pkcs12CheckStatus {
		Good,
		InvalidPkcs12,
		WrongPassword,
		CertBagAttributeFailure,
	}
}
