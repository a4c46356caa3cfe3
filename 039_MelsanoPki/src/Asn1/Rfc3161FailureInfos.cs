/*
 * RFC 3161 failure reasons; the numbers are sparse because they follow the standard's failure
 * bits.
 */
namespace Melsano.Pki.Asn1 {
	public enum Rfc3161FailureInfos {
		BadAlgorithm = 0,
		BadRequest = 2,
		BadDataFormat = 5,
		TimeNotAvailable = 14,
		UnacceptedPolicy = 15,
		UnacceptedExtension = 16,
		AddInfoNotAvailable = 17,
		SystemFailure = 25
	}
}
