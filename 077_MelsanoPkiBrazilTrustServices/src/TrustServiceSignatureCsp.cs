using System.IO;
using System.Threading.Tasks;

namespace Melsano.Pki.BrazilTrustServices {
	/// <summary>
	/// Synchronous ISignatureCsp over the asynchronous remote signer. Hashing is done locally with
	/// the chosen digest, and only the hash is sent.
	/// </summary>
	internal class TrustServiceSignatureCsp : ISignatureCsp {

		private readonly TrustServiceKey key;
		private readonly DigestAlgorithm digestAlgorithm;

		public TrustServiceSignatureCsp(TrustServiceKey key, DigestAlgorithm digestAlgorithm) {
			this.key = key;
			this.digestAlgorithm = digestAlgorithm;
		}

		/// <summary>
		/// Always true, because the key is held remotely and signing goes through the session.
		/// </summary>
		public bool CanSign => true;

		/// <summary>
		/// Signs a buffer using the current signature algorithm and the initialized hash algorithm.
		/// </summary>
		/// <param name="buffer">Input data to compute the hash code for.</param>
		public byte[] SignData(byte[] buffer) {
			return SignHash(digestAlgorithm.ComputeHash(buffer));
		}

		/// <summary>
		/// Signs an input stream using the current signature algorithm and the initialized hash algorithm.
		/// </summary>
		/// <param name="inputStream">The stream of input data to compute the hash code for.</param>
		public byte[] SignData(Stream inputStream) {
			return SignHash(digestAlgorithm.ComputeHash(inputStream));
		}

		/// <summary>
		/// Signs a data segment using the current signature algorithm and the initialized hash algorithm, beginning at the specified offset and for the specified length.
		/// </summary>
		/// <param name="buffer">Input data to compute the hash code for.</param>
		/// <param name="offset">The position into the byte array at which to begin computing the hash code.</param>
		/// <param name="count">The number of bytes in the byte array to use as data.</param>
		public byte[] SignData(byte[] buffer, int offset, int count) {
			return SignHash(digestAlgorithm.ComputeHash(buffer, offset, count));
		}

		/// <summary>
		/// Signs the precomputed hash value using the current signature algorithm.
		/// </summary>
		/// <param name="hash">The precomputed hash value of the data that is to be signed.</param>
		public byte[] SignHash(byte[] hash) {
			// Blocks on the asynchronous call. Task.Run keeps the awaited work off any captured
			// synchronization context, so the wait does not deadlock on it.
			return Task.Run(() => key.SignHashAsync(hash, digestAlgorithm)).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Verifies that a digital signature is valid by calculating the hash value of the specified data using the hash algorithm and verifying the hash value against the signature using the specified public key.
		/// </summary>
		/// <param name="dataSigned">The original data for the signature.</param>
		/// <param name="signature">The signature to be verified.</param>
		public bool VerifyData(byte[] dataSigned, byte[] signature) {
			return VerifyHash(digestAlgorithm.ComputeHash(dataSigned), signature);
		}

		/// <summary>
		/// Verifies that a digital signature is valid by determining the hash value in the signature using the specified public key and comparing it to the hash value of the specified data.
		/// </summary>
		/// <param name="hashSigned">The original hash value for the signature.</param>
		/// <param name="signature">The signature to be verified.</param>
		public bool VerifyHash(byte[] hashSigned, byte[] signature) {
			return key.VerifyHash(hashSigned, signature, digestAlgorithm);
		}

	}
}
