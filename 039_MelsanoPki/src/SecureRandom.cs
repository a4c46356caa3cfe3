using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Prng;

namespace Melsano.Pki {
	/// <summary>
	/// A cryptographically strong random generator (BouncyCastle's), seeded from the platform's
	/// generator or from the one given.
	/// </summary>
	public class SecureRandom : Org.BouncyCastle.Security.SecureRandom {

		public SecureRandom() {
		}

		public SecureRandom(RandomNumberGenerator rng) : base(new CryptoApiRandomGenerator(rng)) {
		}

		/// <summary>
		/// A password of the given length drawn from the given characters.
		/// </summary>
		public string NextPassword(string alphabet, int length) {
			return new string(Enumerable.Range(0, length).Select(i => alphabet[Next(alphabet.Length)]).ToArray());
		}
	}
}
