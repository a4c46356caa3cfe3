/*
 * Wraps an RSACryptoServiceProvider to encrypt and decrypt through IEncryptionCsp, turning
 * RSAEncryption parameters into the provider's padding flag; decryption is refused when the key
 * has only public parts.
 */
using System;
using System.Security.Cryptography;

namespace Melsano.Pki {
	internal class LegacyRSAEncryptionCsp : IEncryptionCsp {
		private readonly RSACryptoServiceProvider csp;
		private readonly bool _CanDecrypt;

		internal LegacyRSAEncryptionCsp(RSAParameters rsaParameters) {
			csp = new RSACryptoServiceProvider();
			csp.ImportParameters(rsaParameters);
			// PublicOnly is false only when the imported parameters carry private parts, so
			// decryption is allowed just in that case.
			_CanDecrypt = !csp.PublicOnly;
		}

		internal LegacyRSAEncryptionCsp(RSAPublicKey publicKey) {
			csp = new RSACryptoServiceProvider();
			csp.ImportParameters(publicKey.RSAParameters);
			// Only public parameters are imported here, so this instance can never decrypt.
			_CanDecrypt = false;
		}

		internal LegacyRSAEncryptionCsp(RSACryptoServiceProvider csp) {
			this.csp = csp;
			_CanDecrypt = !csp.PublicOnly;
		}

		public bool CanDecrypt {
			get {
				return _CanDecrypt;
			}
		}

		public byte[] Decrypt(byte[] ciphertext, EncryptionParameters parameters) {
			if (!CanDecrypt) {
				throw new NotSupportedException(t.A(1625919504) /* "This encryption CSP is for public key only." */);
			}
			// The flag is the provider's fOAEP argument: true selects OAEP with SHA-1, false
			// selects PKCS#1 v1.5.
			var byteSwap = getPadding(parameters);
			return csp.Decrypt(ciphertext, byteSwap);
		}

		public byte[] Encrypt(byte[] plaintext, EncryptionParameters parameters) {
			var byteSwap = getPadding(parameters);
			return csp.Encrypt(plaintext, byteSwap);
		}

		private bool getPadding(EncryptionParameters parameters) {
			var rsaParameters = parameters as RSAEncryption;

			if (rsaParameters == null) {
				throw new ArgumentException(string.Format(t.A(1625919576) /* "Expected a RSAEncryption, got {0}." */, parameters.GetType()), t.A(1625919877) /* "parameters" */);
			}

			if (rsaParameters == RSAEncryption.OaepSHA1) {
				return true;
			}

			if (rsaParameters == RSAEncryption.Pkcs1) {
				return false;
			}

			// The bool flag can express only these two paddings, so any other RSAEncryption ends
			// here.
			throw new NotSupportedException(t.A(1625919888) /* "Algorithm is not supported: " */ + rsaParameters.Name);
		}

	}
}
