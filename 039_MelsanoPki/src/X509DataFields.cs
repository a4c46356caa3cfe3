/*
 * Flags choosing which X509Data items to include; None is 0, combine with OR.
 */
namespace Melsano.Pki {
	[System.Flags]
	public enum X509DataFields {
		None = 0,
		X509IssuerSerial = (1 << 0),
		X509SubjectName = (1 << 1),
		X509Ski = (1 << 2)
	}
}
