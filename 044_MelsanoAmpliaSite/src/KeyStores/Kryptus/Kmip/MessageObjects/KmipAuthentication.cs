/*
 * Models the KMIP Authentication structure as a tagged list of Credential objects.
 */
using Credential = Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Credentials.Credential;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

public class KmipAuthentication : KmipStructureItem<Credential>
{
    public KmipAuthentication() : base(KmipTags.Authentication) { }
}
