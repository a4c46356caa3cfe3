/*
 * Abstract base that tags each credential payload structure CredentialValue. Subclasses supply the
 * child items.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Credentials;

public abstract class CredentialValue : KmipStructureItem<KmipObject>
{

	protected CredentialValue() :
		base(KmipTags.CredentialValue)
	{ }

}
