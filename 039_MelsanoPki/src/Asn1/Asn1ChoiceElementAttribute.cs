using System;

namespace Melsano.Pki.Asn1
{
	/// <summary>
	/// Specifies properties of properties parsed from and encoded to a CHOICE element.
	/// </summary>
	public class Asn1ChoiceElementAttribute : Attribute
	{
		/// <summary>
		/// On decode, matched against the context tag number of the DerTaggedObject; only the
		/// property whose Tag matches is set.
		/// </summary>
		private int _Tag;
		/// <summary>
		/// Null means the property's type is decoded through its own Asn1TypeAttribute; a value
		/// forces primitive decoding instead.
		/// </summary>
		private Asn1PrimitiveTypes? _PrimitiveType;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Melsano.Pki.Asn1.Asn1ChoiceElementAttribute"/> class.
		/// </summary>
		/// <param name="tag">The context tag of this element.</param>
		public Asn1ChoiceElementAttribute(int tag)
		{
			Tag = tag;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Melsano.Pki.Asn1.Asn1ChoiceElementAttribute"/> class.
		/// </summary>
		/// <param name="tag">The context tag of this element.</param>
		/// <param name="type">The primitive type of the DER value of this element.</param>
		public Asn1ChoiceElementAttribute(int tag, Asn1PrimitiveTypes type)
		{
			Tag = tag;
			PrimitiveType = type;
		}

		/// <summary>
		/// Gets the context tag of this element.
		/// </summary>
		public int Tag { get { return _Tag; } private set { _Tag = value; } }

		/// <summary>
		/// Gets or sets the primitive type of the DER value of this element.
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
