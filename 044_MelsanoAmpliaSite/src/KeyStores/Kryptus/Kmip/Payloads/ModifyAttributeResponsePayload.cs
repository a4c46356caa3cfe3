namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads
{
    /// <summary>
    /// Has no members, because nothing from the ModifyAttribute response payload is read.
    /// </summary>
    public class ModifyAttributeResponsePayload
    {
    }
}
