using System;

namespace Melsano.Pki.Asn1
{
	/// <summary>
	/// Specifies properties of types parsed from and encoded to an RFC 5652 SEQUENCE OF.
	/// </summary>
	public class Asn1SequenceOfAttribute : Asn1TypeAttribute
	{
		/// <summary>
		/// For decoding, the annotated type needs a parameterless constructor and must implement
		/// IList; for encoding it only needs to be IEnumerable.
		/// </summary>
		private Type _ElementType;
		/// <summary>
		/// When set, every element uses this primitive type; when null, ElementType must itself
		/// carry an Asn1TypeAttribute.
		/// </summary>
		private Asn1PrimitiveTypes? _UnderlyingPrimitiveType;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Melsano.Pki.Asn1.Asn1SequenceOfAttribute"/> class.
		/// </summary>
		/// <param name="elementType">The type of the elements in the underlying SEQUENCE OF.</param>
		public Asn1SequenceOfAttribute(Type elementType)
		{
			ElementType = elementType;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Melsano.Pki.Asn1.Asn1SequenceOfAttribute"/> class.
		/// </summary>
		/// <param name="elementType">The type of the elements in the underlying SEQUENCE OF.</param>
		/// <param name="underlyingPrimitiveType">The primitive type of the DER encoding of the element type.</param>
		public Asn1SequenceOfAttribute(Type elementType, Asn1PrimitiveTypes underlyingPrimitiveType)
		{
			ElementType = elementType;
			UnderlyingPrimitiveType = underlyingPrimitiveType;
		}

		/// <summary>
		/// Gets the type of the elements in the underlying SEQUENCE OF.
		/// </summary>
		public Type ElementType { get { return _ElementType; } private set { _ElementType = value; } }

		/// <summary>
		/// Gets the primitive type of the DER encoding of the element type.
		/// </summary>
		public Asn1PrimitiveTypes? UnderlyingPrimitiveType {
			get { return _UnderlyingPrimitiveType; }
			private set { _UnderlyingPrimitiveType = value; }
		}
	}
}
