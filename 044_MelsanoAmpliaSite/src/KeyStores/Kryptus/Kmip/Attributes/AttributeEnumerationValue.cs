/*
 * Wraps any enum value as a KMIP enumeration item tagged AttributeValue, used as an attribute's
 * value.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using System;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;

public class AttributeEnumerationValue : KmipEnumerationItem
{

	public AttributeEnumerationValue(Enum value) :
		base(KmipTags.AttributeValue, value)
	{ }

}
