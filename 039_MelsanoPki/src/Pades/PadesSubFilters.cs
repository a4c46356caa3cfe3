/*
 * Signature sub-filter choices for PAdES signatures, numbered from 0 in order.
 */
#pragma warning disable 1591

namespace Melsano.Pki.Pades {
	public enum PadesSubFilters {
		EtsiCadesDetached,
		AdbePkcs7Detached,
		PbadPades,
		EtsiRfc3161
	}
}
