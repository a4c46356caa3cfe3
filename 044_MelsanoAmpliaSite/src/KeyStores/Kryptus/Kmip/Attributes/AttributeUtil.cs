/*
 * Builds ready-made KmipAttribute objects for common key attributes. Each method pairs a fixed
 * attribute name string with a value item whose KMIP type suits that attribute: integer for length
 * and usage mask, enumeration for algorithm and state, and a nested structure for Name.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Credentials;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;

public static class AttributeUtil
{

	public static KmipAttribute CreateCryptographicLengthAttribute(int length)
	{
		string name = "Cryptographic Length";

		AttributeIntegerValue value = new(length);

		return new KmipAttribute(name, value);
	}


	/// <summary>
	/// The algorithm is sent as an enumeration item, unlike the usage mask, which is cast to an
	/// integer.
	/// </summary>
	public static KmipAttribute CreateCryptographicAlgorithmAttribute(KmipCryptographicAlgorithms algorithm)
	{
		string name = "Cryptographic Algorithm";

		AttributeEnumerationValue value = new(algorithm);

		return new KmipAttribute(name, value);
	}


	/// <summary>
	/// Name takes a structure value rather than plain text, because it holds both the text and a
	/// name type, which defaults to UninterpretedTextString.
	/// </summary>
	public static KmipAttribute CreateNameAttribute(string name, KmipNameTypes nameType = KmipNameTypes.UninterpretedTextString)
	{
		string attributeName = "Name";

		NameAttributeValue value = new(name, nameType);

		return new KmipAttribute(attributeName, value);
	}


	public static KmipAttribute CreateCryptographicUsageMaskAttribute(KmipCryptographicUsageMasks usageMask)
	{
		string name = "Cryptographic Usage Mask";

		// The flag enum is cast to int, so combined flags are sent as one integer: flags worth 4
		// and 8 together become 12.
		AttributeIntegerValue value = new((int)usageMask);

		return new KmipAttribute(name, value);
	}


	public static KmipAttribute CreateStateAttribute(KmipStates state)
	{
		string name = "State";

		AttributeEnumerationValue value = new(state);

		return new KmipAttribute(name, value);
	}

}
