using System;

namespace Melsano.Pki.Asn1
{
	/// <summary>
	/// Specifies properties of properties parsed from and encoded to a SEQUENCE element.
	/// </summary>
	public class Asn1SequenceElementAttribute : Attribute
	{
		/// <summary>
		/// Zero-based position in the SEQUENCE. For encoding, the indexes on a type must run 0..n-1
		/// with no gaps or duplicates, or encoding throws.
		/// </summary>
		private int _Index;
		/// <summary>
		/// Null means the property type must carry its own Asn1TypeAttribute; a value selects
		/// primitive encoding and decoding.
		/// </summary>
		private Asn1PrimitiveTypes? _PrimitiveType;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Melsano.Pki.Asn1.Asn1SequenceElementAttribute"/> class.
		/// </summary>
		/// <param name="index">The index of the property in the underlying SEQUENCE or SEQUENCE OF.</param>
		public Asn1SequenceElementAttribute(int index)
		{
			Index = index;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Melsano.Pki.Asn1.Asn1SequenceElementAttribute"/> class.
		/// </summary>
		/// <param name="index">The index of the property in the underlying SEQUENCE or SEQUENCE OF.</param>
		/// <param name="type">The primitive type of the DER encoding of this property.</param>
		public Asn1SequenceElementAttribute(int index, Asn1PrimitiveTypes type)
		{
			Index = index;
			PrimitiveType = type;
		}

		/// <summary>
		/// Gets the index of the property in the underlying SEQUENCE or SEQUENCE OF.
		/// </summary>
		public int Index { get { return _Index; } private set { _Index = value; } }

		/// <summary>
		/// Gets or sets the primitive type of the DER encoding of this property.
		/// </summary>
		public Asn1PrimitiveTypes? PrimitiveType {
			get {
				return _PrimitiveType;
			}
			set {
				_PrimitiveType = value;
			}
		}
	}
}
