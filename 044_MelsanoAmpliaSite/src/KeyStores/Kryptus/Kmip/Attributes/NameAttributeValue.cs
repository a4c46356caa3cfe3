/*
 * Builds the value of a Name attribute as a structure of two children: the name text tagged
 * NameValue, then the name type tagged NameType.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;

public class NameAttributeValue : AttributeStructureValue
{

	/// <summary>
	/// The parameterless base constructor runs implicitly, so this structure gets the
	/// AttributeValue tag.
	/// </summary>
	public NameAttributeValue(string nameValue, KmipNameTypes nameType)
	{
		Value.AddRange(new List<KmipObject>
		{
			new KmipTextStringItem(KmipTags.NameValue, nameValue),
			new KmipEnumerationItem(KmipTags.NameType, nameType)
		});
	}

}
