using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1.X509;

namespace Melsano.Pki
{
	/// <summary>
	/// Base class for classes that hold information about an asymmetric key algorithm
	/// </summary>
    public abstract class PKAlgorithm
    {
        /// <summary>
        /// The algorithm name
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// The algorithm as an OID
        /// </summary>
        public abstract string Oid { get; }

        /// <summary>
        /// Protected constructor
        /// </summary>
        protected PKAlgorithm()
        {
        }

        /// <summary>
        /// Gets the SignatureAlgorithm object for this algorithm and a desired digest algorithm
        /// </summary>
        /// <param name="digestAlgorithm">The desired digest algorithm</param>
        /// <returns>The object that represents the combined algorithms</returns>
        public abstract SignatureAlgorithm GetSignatureAlgorithm(DigestAlgorithm digestAlgorithm);

        /// <summary>
        /// Gets the RSA algorithm
        /// </summary>
        public static readonly PKAlgorithm RSA = new RSAPKAlgorithm();
        /// <summary>
        /// Gets the DSA algorithm
        /// </summary>
        public static readonly PKAlgorithm DSA = new DSAPKAlgorithm();
        /// <summary>
        /// Gets the EC algorithm
        /// </summary>
        public static readonly PKAlgorithm EC = new ECPKAlgorithm();

        /// <summary>
        /// RSA and DSA are registered here. All the lookups below search this list, so any algorithm
        /// left out of it makes them return null.
        /// </summary>
        private static List<PKAlgorithm> instances = new List<PKAlgorithm>() { RSA, DSA };

        internal static PKAlgorithm GetInstance(AlgorithmIdentifier algId)
        {
            // Lookups match on the OID string and return null when nothing matches.
            return instances.Find(a => a.Oid == algId.Algorithm.Id);
        }

        /// <summary>
        /// Gets a public-key algorithm given its name
        /// </summary>
        /// <param name="name">Public key algorithm name</param>
        /// <returns>The public key algorithm object instance</returns>
        public static PKAlgorithm GetInstanceByName(string name)
        {
            return instances.Find(a => a.Name == name);
        }

        /// <summary>
        /// Gets a public-key algorithm given its OID
        /// </summary>
        /// <param name="oid">Public key algorithm OID</param>
        /// <returns>The public key algorithm object instance</returns>
        public static PKAlgorithm GetInstanceByOID(string oid)
        {
            return instances.Find(a => a.Oid == oid);
        }

        internal abstract AlgorithmIdentifier GetAsn1(object algParams);

        /// <summary>
		/// Compares two PKAlgorithm objects
		/// </summary>
		/// <param name="a">Left-hand object of the comparison</param>
		/// <param name="b">Right-hand object of the comparison</param>
		/// <returns>True if both objects refer to the same algorithm, false if not or if one of the objects is null</returns>
		public static bool operator==(PKAlgorithm a, PKAlgorithm b) {
			// Identity is checked first, so two nulls compare as equal.
			if (ReferenceEquals(a, b)) {
				return true;
			}
			// The casts to object avoid calling this operator again and recursing.
			if ((object)a == null || (object)b == null) {
				return false;
			}
			// Two instances are equal when their OIDs are equal, even if they are different
			// objects.
			return a.Oid == b.Oid;
		}

		/// <summary>
		/// Compares two PKAlgorithm objects
		/// </summary>
		/// <param name="a">Left-hand object of the comparison</param>
		/// <param name="b">Right-hand object of the comparison</param>
		/// <returns>True if both objects refer to different algorithms, false if not or if both objects are null</returns>
		public static bool operator!=(PKAlgorithm a, PKAlgorithm b) {
			return !(a == b);
		}

		/// <summary>
		/// Compares two PKAlgorithm objects
		/// </summary>
		/// <param name="obj">Object to compare against this instance</param>
		/// <returns>True if both objects refer to the same algorithm, false if not or if one of the objects is null</returns>
		public override bool Equals(object obj) {
			if (!(obj is PKAlgorithm)) {
				return false;
			}
			return this == (PKAlgorithm)obj;
		}

		/// <summary>
		/// Compares two PKAlgorithm objects
		/// </summary>
		/// <param name="other">Object to compare against this instance</param>
		/// <returns>True if both objects refer to the same algorithm, false if not or if one of the objects is null</returns>
		public bool Equals(PKAlgorithm other) {
			return this == other;
		}

		/// <summary>
		/// Gets the hash code for this instance
		/// </summary>
		/// <returns>The hash code</returns>
		public override int GetHashCode() {
			// The hash code follows the OID, to agree with Equals. Base hashing is used only when
			// Oid is null.
			if (Oid == null) {
				return base.GetHashCode();
			}
			return Oid.GetHashCode();
		}
    }
}
