using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.IO;

using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// Describes a digest algorithm.
	/// </summary>
	public abstract class DigestAlgorithm {
		#region abstract & interface members
		
		/// <summary>
		/// Gets the name of the digest algorithm.
		/// </summary>
		public abstract string Name { get; }
		
		/// <summary>
		/// Gets the digest algorithm object identifier (OID).
		/// </summary>
		public abstract string Oid { get; }
		
		/// <summary>
		/// Gets the algorithm URL, as per the XML Signature specification.
		/// </summary>
		public abstract string XmlUri { get; }
		
		/// <summary>
		/// Gets the length in bytes of the digest value outputted by this algorithm.
		/// </summary>
		public abstract int ByteLength { get; }
		
		/// <summary>
		/// Gets a .NET CSP capable of performing digest calculations.
		/// </summary>
		public abstract HashAlgorithm GetCsp();
		
		/// <summary>
		/// Gets the algorithm name expressed by HashAlgorithmName of .NET Framework 4.6 or greater.
		/// </summary>
		public abstract HashAlgorithmName HashAlgorithmName { get; }
		
		/// <summary>
		/// Used in ASN.1 structures such as AlgorithmIdentifier; each subclass supplies its own.
		/// </summary>
		internal abstract BC.Asn1.X509.AlgorithmIdentifier GetAsn1();
		
		#endregion
		
		/// <summary>
		/// Gets a MD5 digest algorithm object.
		/// </summary>
		public static readonly DigestAlgorithm MD5 = new MD5DigestAlgorithm();

		/// <summary>
		/// Gets a SHA-1 digest algorithm object.
		/// </summary>
		public static readonly DigestAlgorithm SHA1 = new SHA1DigestAlgorithm();

		/// <summary>
		/// Gets a SHA-256 digest algorithm object.
		/// </summary>
		public static readonly DigestAlgorithm SHA256 = new SHA256DigestAlgorithm();

		/// <summary>
		/// Gets a SHA-384 digest algorithm object.
		/// </summary>
		public static readonly DigestAlgorithm SHA384 = new SHA384DigestAlgorithm();

		/// <summary>
		/// Gets a SHA-512 digest algorithm object.
		/// </summary>
		public static readonly DigestAlgorithm SHA512 = new SHA512DigestAlgorithm();

		/// <summary>
		/// Protected default constructor
		/// </summary>
		protected DigestAlgorithm() {}
		
		/// <summary>
		/// Lookup order for name, OID and URI searches; the first match wins.
		/// </summary>
		private static List<DigestAlgorithm> supportedAlgorithms = new List<DigestAlgorithm>(new[] { MD5, SHA1, SHA256, SHA384, SHA512 });

		/// <summary>
		/// Gets a DigestAlgorithm pertaining to the provided algorithm name.
		/// </summary>
		/// <exception cref="Exception">if the provided name does not match a valid digest algorithm</exception>
		public static DigestAlgorithm GetInstanceByName(
				string name
			) {
			DigestAlgorithm result;
			if (!TryGetInstanceByName(name, out result)) {
				throw new Exception("Unkonwn digest algorithm for name: " + name);
			}
			return result;
		}
		
		/// <summary>
		/// Attempts to get a DigestAlgorithm pertaining to the provided algorithm name.
		/// </summary>
		/// <param name="name">The name of the digest algorithm</param>
		/// <param name="alg">The obtained digest algorithm, if true is returned</param>
		/// <returns>true if the name matches a valid digest algorithm, false otherwise</returns>
		public static bool TryGetInstanceByName(
				string name,
				out DigestAlgorithm alg
			) {
			// Names are matched loosely by algNamesEquivalent, not by exact text.
			alg = supportedAlgorithms.Find((DigestAlgorithm candidate) => algNamesEquivalent(candidate.Name, name));
			
			if (alg == null) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Few digest algorithm's names differ only from their separators (empty or - char), explaining this here to help with next codes.
		/// The SHA-256 digest FIPS PUB 180-4 name is "SHA-256" but some Frameworks/CSPs can refer for it as SHA256 or SHA2-256 on user interface or internal names, making a confusion, and this function deals with that.
		/// </summary>
		private static bool algNamesEquivalent(string first, string second) {
			List<string> names = new List<string>();
			names.Add(first);
			names.Add(second);
			// A null or empty name never matches, even another empty name.
			if (names.Any(string.IsNullOrEmpty)) {
				return false;
			}
			List<string> normalized = names.ConvertAll(delegate(string name) {
				// Lower-cases and removes every '-' and every '2'; "SHA2-256", "sha256" and
				// "SHA-256" all give "sha56". Digits 2 within other names are removed as well, on
				// both sides alike.
				return name.Trim().ToLower().Replace("-", string.Empty).Replace("2", string.Empty);
			});
			return (normalized[0] == normalized[1]);
		}

		/// <summary>
		/// Gets a DigestAlgorithm pertaining to the provided object identifier (OID).
		/// </summary>
		/// <exception cref="Exception">if the provided OID does not match a valid digest
		/// algorithm</exception>
		public static DigestAlgorithm GetInstanceByOid(
				string oid
			) {
			DigestAlgorithm result;
			if (!TryGetInstanceByOid(oid, out result)) {
				throw new Exception("Unkonwn digest algorithm for OID: " + oid);
			}
			return result;
		}
		
		/// <summary>
		/// Attempts to get a DigestAlgorithm pertaining to the provided object identifier (OID).
		/// </summary>
		/// <param name="oid">The object identifier of the digest algorithm</param>
		/// <param name="alg">The obtained digest algorithm, if true is returned</param>
		/// <returns>true if the OID matches a valid digest algorithm, false otherwise</returns>
		public static bool TryGetInstanceByOid(
				string oid,
				out DigestAlgorithm alg
			) {
			// Exact string match on the dotted OID; no trimming.
			alg = supportedAlgorithms.Find((DigestAlgorithm candidate) => candidate.Oid == oid);
			if (alg == null) {
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Gets a DigestAlgorithm pertaining to the provided algorithm URI.
		/// </summary>
		/// <exception cref="Exception">if the provided URI does not match a valid digest algorithm</exception>
		public static DigestAlgorithm GetInstanceByXmlUri(
				string xmlUri
			) {
			// Unlike the other lookups this has no Try form; an unmatched or null URI throws.
			DigestAlgorithm result = supportedAlgorithms.Find((DigestAlgorithm candidate) => candidate.XmlUri == xmlUri);
			if (result == null) {
				throw new Exception("Unkonwn digest algorithm for XmlUri: " + xmlUri);
			}
			return result;
		}
		
		/// <summary>
		/// Gets a DigestAlgorithm pertaining to the provided value of HashAlgorithmName of .NET Framework 4.6 or greater.
		/// </summary>
		/// <exception cref="Exception">if the provided name does not match a valid digest algorithm</exception>
		public static DigestAlgorithm GetInstanceByHashAlgorithmName(
				HashAlgorithmName name
			) {
			DigestAlgorithm result;
			if (!TryGetInstanceByHashAlgorithmName(name, out result)) {
				throw new Exception("Unkonwn digest algorithm for name: " + name.Name);
			}
			return result;
		}
		
		/// <summary>
		/// Attempts to get a DigestAlgorithm pertaining to the provided value of HashAlgorithmName of .NET Framework 4.6 or greater.
		/// </summary>
		/// <returns>true if the name matches a valid digest algorithm, false otherwise</returns>
		public static bool TryGetInstanceByHashAlgorithmName(
				HashAlgorithmName name,
				out DigestAlgorithm alg
			) {
			// The out value is null whenever false is returned.
			alg = null;
			if (name == HashAlgorithmName.MD5) {
				alg = MD5;
			} else if (name == HashAlgorithmName.SHA1) {
				alg = SHA1;
			} else if (name == HashAlgorithmName.SHA256) {
				alg = SHA256;
			} else if (name == HashAlgorithmName.SHA384) {
				alg = SHA384;
			} else if (name == HashAlgorithmName.SHA512) {
				alg = SHA512;
			} else {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets a DigestAlgorithm pertaining to the provided Asn1 AlgorithmIdentifier.
		/// </summary>
		internal static DigestAlgorithm GetInstanceFromAsn1Object(
				BC.Asn1.X509.AlgorithmIdentifier algorithmIdentifier
			) {
			return DigestAlgorithm.GetInstanceByOid(algorithmIdentifier.Algorithm.Id);
		}
		
		internal static List<DigestAlgorithm> GetSupportedAlgorithms() {
			// A copy, so callers cannot alter the shared lookup list.
			return new List<DigestAlgorithm>(supportedAlgorithms);
		}
		
		/// <summary>
		/// Gets "safe" algorithms, all those that (currently) have a several safety margin, where finding collisions, in theory or practice, is not possible
		/// </summary>
		internal static List<DigestAlgorithm> GetSafeAlgorithms() {
			return new List<DigestAlgorithm>(new[] { SHA256, SHA384, SHA512 });
		}

		/// <summary>
		/// Implements equality check.
		/// </summary>
		public static bool operator ==(
				DigestAlgorithm a,
				DigestAlgorithm b
			) {
			if (ReferenceEquals(a, b)) {
				return true;
			}
			if (((object)a == null) || ((object)b == null)) {
				return false;
			}
			// Two instances count as equal when their OIDs match, even if they are distinct
			// objects.
			return a.Oid == b.Oid;
		}
		
		/// <summary>
		/// Implements inequality check.
		/// </summary>
		public static bool operator !=(
				DigestAlgorithm a,
				DigestAlgorithm b
			) {
			return !(a == b);
		}

		/// <summary>
		/// Implements value equality check.
		/// </summary>
		public override bool Equals(object obj) {
			if (!(obj is DigestAlgorithm)) {
				return false;
			}
			return (this == (DigestAlgorithm)obj);
		}
		
		public bool Equals(DigestAlgorithm other) {
			return (this == other);
		}

		/// <summary>
		/// Implements hashing.
		/// </summary>
		public override int GetHashCode() {
			// Hash follows the OID so equal algorithms hash the same, as == requires.
			if (Oid == null) {
				return base.GetHashCode();
			}
			return Oid.GetHashCode();
		}

		/// <summary>
		/// Computes the hash of the provided data.
		/// </summary>
		/// <param name="buffer">The input data</param>
		/// <returns>The computed hash</returns>
		public byte[] ComputeHash(
				byte[] buffer
			) {
			// A new hash object is made for each call, so concurrent calls share no state.
			return GetCsp().ComputeHash(buffer);
		}
		
		/// <summary>
		/// Computes the hash of the provided data.
		/// </summary>
		/// <param name="inputStream">The input data stream</param>
		/// <returns>The computed hash</returns>
		public byte[] ComputeHash(
				Stream inputStream
			) {
			return GetCsp().ComputeHash(inputStream);
		}
		
		/// <summary>
		/// Computes the hash of the provided data.
		/// </summary>
		/// <param name="buffer">The input data</param>
		/// <param name="offset">The offset from where to read data</param>
		/// <param name="count">The number of bytes to read</param>
		/// <returns>The computed hash</returns>
		public byte[] ComputeHash(
				byte[] buffer,
				int offset,
				int count
			) {
			return GetCsp().ComputeHash(buffer, offset, count);
		}

		/// <summary>
		/// Checks if the provided digest value has its length in accordance to this digest algorithm.
		/// </summary>
		/// <exception cref="ArgumentException">If the digest value does not have the expected length</exception>
		public void CheckLength(
				byte[] digestValue
			) {
			// Throws on a null array with NullReferenceException, not ArgumentException.
			if (digestValue.Length != ByteLength) {
				throw new ArgumentException(
					String.Format("The provided {0} digest value must contain {1} bytes, and it actually contains {2}", Name, ByteLength, digestValue.Length)
				);
			}
		}
	}
}
