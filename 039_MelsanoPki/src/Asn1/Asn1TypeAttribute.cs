using System;

namespace Melsano.Pki.Asn1
{
	/// <summary>
	/// Specifies properties of types parsed from and encoded to a RFC 5652 ASN.1 SET, SEQUENCE or CHOICE.
	/// </summary>
	public class Asn1TypeAttribute : Attribute
	{
	}
}
