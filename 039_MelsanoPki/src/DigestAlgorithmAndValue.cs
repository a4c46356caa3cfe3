using System;
using System.Collections.Generic;

namespace Melsano.Pki {
	/// <summary>
	/// Pairs a digest algorithm with a value; the array is stored as given, so outside changes to
	/// it show through.
	/// </summary>
	public class DigestAlgorithmAndValue {
		private DigestAlgorithm algorithm;
		byte[] value;
		
		/// <summary>
		/// Builds a new digest algorithm and value.
		/// </summary>
		/// <param name="digestAlgorithm">the digest algorithm</param>
		/// <param name="digestValue">the digest value</param>
		public DigestAlgorithmAndValue(
				DigestAlgorithm digestAlgorithm,
				byte[] digestValue
			) {
			setAlgorithm(digestAlgorithm);
			setValue(digestValue);
		}
		
		/// <summary>
		/// Gets the digest algorithm associated withthis object.
		/// </summary>
		public DigestAlgorithm Algorithm {
			get { return algorithm; }
		}
        
		private void setAlgorithm(DigestAlgorithm newAlgorithm) {
			algorithm = newAlgorithm;
		}
		
		/// <summary>
		/// Gets the digest value associated withthis object.
		/// </summary>
		public byte[] Value {
			get { return value; }
		}
		
		private void setValue(byte[] newValue) {
			value = newValue;
		}
		
		/// <summary>
		/// Checks if the byte length of the digest value is equivalent to the output length of the
		/// associated digest algorithm.
		/// </summary>
		/// <exception cref="System.ArgumentException">if the digest value length does not match the
		/// digest algorithm output length.</exception>
		public void CheckValueLength() {
			Algorithm.CheckLength(Value);
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object"/> is equal to this object.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}
			if (ReferenceEquals(obj, this)) {
				return true;
			}
			if (!(obj is DigestAlgorithmAndValue)) {
				return false;
			}
			DigestAlgorithmAndValue other = (DigestAlgorithmAndValue)obj;
			// Algorithms compare by OID through the overloaded operator.
			if (Algorithm != other.Algorithm) {
				return false;
			}
			// Two null values are equal; one null and one present are not.
			if (Value == null || other.Value == null) {
				return Value == other.Value;
			}
			return Extensions.ByteArraySequenceEqual(Value, other.Value);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Melsano.Pki.DigestAlgorithmAndValue"/> is equal to this object.
		/// </summary>
		public bool Equals(DigestAlgorithmAndValue other) {
			if (other == null) {
				return false;
			}
			if (ReferenceEquals(other, this)) {
				return true;
			}
			if (Algorithm != other.Algorithm) {
				return false;
			}
			if (Value == null || other.Value == null) {
				return Value == other.Value;
			}
			return Extensions.ByteArraySequenceEqual(Value, other.Value);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		public override int GetHashCode() {
			List<int> hashCodes = new List<int>();
			if (Algorithm != null) {
				hashCodes.Add(Algorithm.GetHashCode());
			}
			if (Value != null) {
				hashCodes.Add(InternalUtil.DeriveHashCodeFromByteArray(Value));
			}
			// Missing parts are left out, so a null algorithm and a null value both reduce to an
			// empty list.
			return InternalUtil.CombineHashCodes(hashCodes);
		}
	}
}
