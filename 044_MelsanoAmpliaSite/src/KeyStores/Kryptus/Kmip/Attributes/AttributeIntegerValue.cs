/*
 * Wraps an int as a KMIP integer item tagged AttributeValue, the numeric value of an attribute.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;

public class AttributeIntegerValue : KmipIntegerItem
{

	public AttributeIntegerValue(int value) :
		base(KmipTags.AttributeValue, value)
	{ }

}
