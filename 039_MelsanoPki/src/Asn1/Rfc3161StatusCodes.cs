/*
 * RFC 3161 response status values 0 to 5, Granted first.
 */
namespace Melsano.Pki.Asn1 {
	public enum Rfc3161StatusCodes {
		Granted = 0,
		GrantedWithMods = 1,
		Rejection = 2,
		Waiting = 3,
		RevocationWarning = 4,
		RevocationNotification = 5
	}
}
