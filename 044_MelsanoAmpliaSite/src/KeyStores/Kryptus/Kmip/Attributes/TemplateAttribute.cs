/*
 * Groups a list of KmipAttribute objects into one structure, tagged TemplateAttribute by default
 * or with a tag the caller chooses.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;

public class TemplateAttribute : KmipStructureItem<KmipAttribute>
{

	public TemplateAttribute(List<KmipAttribute> attributes) :
		base(KmipTags.TemplateAttribute)
	{
		// Attributes are copied in list order, so an empty list gives an empty structure and a
		// null list throws from AddRange.
		Value.AddRange(attributes);
	}


	public TemplateAttribute(KmipTags tag, List<KmipAttribute> attributes) :
		base(tag)
	{
		Value.AddRange(attributes);
	}


}
