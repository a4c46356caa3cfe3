/*
 * Builds a KMIP Attribute structure with exactly two children in order: the name as an
 * AttributeName text item, then the given value object as passed.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;

public class KmipAttribute : KmipStructureItem<KmipObject>
{

	public KmipAttribute(string attributeName, KmipObject attributeValue) :
		base(KmipTags.Attribute)
	{
		Value.AddRange(new List<KmipObject>
		{
			new AttributeName(attributeName),
			attributeValue
		});
	}

}
