namespace Melsano.Pki.Asn1
{
	/// <summary>
	/// Specifies properties of types parsed from and encoded to an RFC 5652 SEQUENCE.
	/// </summary>
	public class Asn1SequenceAttribute : Asn1TypeAttribute
	{
	}
}
