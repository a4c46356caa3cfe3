/*
 * Wraps a string as a KMIP text item tagged AttributeName, which KmipAttribute always places
 * first.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;

public class AttributeName : KmipTextStringItem
{

	public AttributeName(string name) :
		base(KmipTags.AttributeName, name)
	{ }

}
