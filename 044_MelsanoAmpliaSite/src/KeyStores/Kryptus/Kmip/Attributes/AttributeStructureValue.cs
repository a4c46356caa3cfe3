/*
 * Empty KMIP structure tagged AttributeValue, which subclasses fill with the fields of composite
 * attribute values.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;

public class AttributeStructureValue : KmipStructureItem<KmipObject>
{

	public AttributeStructureValue() :
	  base(KmipTags.AttributeValue)
	{ }

}
