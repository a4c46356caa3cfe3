/*
 * Holds RSA key material in memory and builds signing or encryption providers from it, making a
 * new provider on each call.
 */
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.Pki {
	/// <summary>
	/// Melsano.Pki implementation of RSAKey, that relies in clear-text key material. 
	/// </summary>	
	internal class RSASoftwareKey : IPrivateKey {
		
		/// <summary>
		/// RSAParameters is a struct, so this copy shares its byte arrays with the caller.
		/// </summary>
		private RSAParameters rsaParams;
		
		public RSASoftwareKey(RSAParameters rsaParams) {
			this.rsaParams = rsaParams;
		}
		
		public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm) {
			return new RSASignatureCsp(digestAlgorithm, rsaParams);
		}

		public IEncryptionCsp GetEncryptionCsp() {
			return new LegacyRSAEncryptionCsp(rsaParams);
		}
		
	}
}
