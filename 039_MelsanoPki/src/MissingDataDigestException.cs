using System;
using System.Security.Cryptography.Xml;

namespace Melsano.Pki {

	/// <summary>
	/// The exception that is thrown when any operation which needs a specific data digest is performed (e.g., on a <see cref="CadesSigner"/>), but said digest
	/// is missing.
	/// </summary>
	public class MissingDataDigestException : Exception {

		/// <summary>
		/// Initializes a new instance of <see cref="MissingDataDigestException"/> with the given digest algorithm.
		/// </summary>
		/// <param name="digestAlgorithm">The missing digest algorithm.</param>
		public MissingDataDigestException(DigestAlgorithm digestAlgorithm)
			: base(string.Format("Missing data digest for digest algorithm {0}", digestAlgorithm.Name)) {
			// Kept so handlers can tell which algorithm's digest is needed; the base message reads
			// Name, so a null algorithm throws before reaching here.
			this.DigestAlgorithm = digestAlgorithm;
		}

		/// <summary>
		/// Gets the missing digest algorithm.
		/// </summary>
		public DigestAlgorithm DigestAlgorithm {
			get; private set;
		}

	}

}
