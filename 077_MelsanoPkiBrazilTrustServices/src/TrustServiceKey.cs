/*
 * Acts as a private key whose signing happens in a remote trust service session. GetSignatureCsp
 * hands out a TrustServiceSignatureCsp that calls back into SignHashAsync. SignHashAsync asks the
 * session to sign by certificate alias, then checks the result against the local public key.
 * Encryption goes straight to the public key.
 */
using System.Threading.Tasks;

namespace Melsano.Pki.BrazilTrustServices {
	internal class TrustServiceKey : IPrivateKey {

		private readonly TrustServiceSession session;
		private readonly string certAlias;
		private readonly PublicKey publicKey;

		public TrustServiceKey(TrustServiceSession session, string certAlias, PublicKey publicKey) {
			this.session = session;
			this.certAlias = certAlias;
			this.publicKey = publicKey;
		}

		public IEncryptionCsp GetEncryptionCsp() {
			return publicKey.GetEncryptionCsp();
		}

		public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm) {
			return new TrustServiceSignatureCsp(this, digestAlgorithm);
		}

		internal async Task<byte[]> SignHashAsync(byte[] hash, DigestAlgorithm digestAlgorithm) {
			byte[] signature = await session.SignHashAsync(certAlias, hash, digestAlgorithm);
			// A returned signature that does not verify for this hash is rejected; the message
			// includes its length and Base64 text.
			if (!VerifyHash(hash, signature, digestAlgorithm)) {
				throw new TrustServiceException($"Trust service {session.Service} returned an invalid signature: ({signature.Length}) {System.Convert.ToBase64String(signature)}", session.Service);
			}
			return signature;
		}

		internal bool VerifyHash(byte[] hashSigned, byte[] signature, DigestAlgorithm digestAlgorithm) {
			return publicKey.VerifyHash(digestAlgorithm, hashSigned, signature);
		}

	}
}
