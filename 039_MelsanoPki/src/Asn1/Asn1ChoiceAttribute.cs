namespace Melsano.Pki.Asn1
{
	/// <summary>
	/// Specifies properties of types parsed from and encoded to a union RFC 5652 CHOICE.
	/// </summary>
	public class Asn1ChoiceAttribute : Asn1TypeAttribute
	{
	}
}
