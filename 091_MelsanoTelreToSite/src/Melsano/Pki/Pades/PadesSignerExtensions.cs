/*
 * Gets the bytes to sign and the hash algorithm from a PAdES signer and packages them as remote
 * signature parameters.
 */
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.TelreTo.Site;

namespace Melsano.Pki.Pades {
	public static class PadesSignerExtensions {

		public static RemoteSignatureParameters GetToSign(this PadesSigner signer, out byte[] transferData) {
			SignatureAlgorithm hashAlgorithm;
			// transferData comes straight from GetToSignBytes.
			var bytesToSign = signer.GetToSignBytes(out hashAlgorithm, out transferData);
			return RemoteSignatureParameters.CreateFromToSignData(bytesToSign, hashAlgorithm);
		}
    }
}
