/*
 * Wraps a string as a KMIP text item tagged AttributeValue, the textual value of an attribute.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;

public class AttributeStringValue : KmipTextStringItem
{

	public AttributeStringValue(string value) :
		base(KmipTags.AttributeValue, value)
	{}

}
