/*
 * Signature filter choices for PAdES signatures, numbered from 0 in order.
 */
#pragma warning disable 1591

namespace Melsano.Pki.Pades {
	public enum PadesFilters {
		AdobePPKLite,
		AdobePPKMS,
		VerisignPPKVS,
		PbadPades
	}
}
