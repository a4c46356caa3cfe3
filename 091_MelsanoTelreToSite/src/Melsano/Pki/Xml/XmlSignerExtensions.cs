/*
 * Builds remote signature parameters from the hash an XML signer generates, not from raw bytes.
 */
using Melsano.Pki;
using Melsano.Pki.Xml;
using Melsano.TelreTo.Site;

namespace Melsano.Pki.Xml {
    public static class XmlSignerExtensions {

        public static RemoteSignatureParameters GetToSign(this XmlSigner signer, out byte[] transferData) {
            SignatureAlgorithm hashAlgorithm;
			// transferData comes straight from GenerateToSignHash.
			var toSignHash = signer.GenerateToSignHash(out hashAlgorithm, out transferData);
            return RemoteSignatureParameters.CreateFromToSignHash(toSignHash, hashAlgorithm);
		}
    }
}
