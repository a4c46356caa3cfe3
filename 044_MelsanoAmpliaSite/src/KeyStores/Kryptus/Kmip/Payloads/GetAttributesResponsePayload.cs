/*
 * Declares an empty payload class that has no members and carries no data.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    public class GetAttributesResponsePayload
    {
    }
}
