/*
 * Remote signature state subtype that adds no members of its own.
 */
namespace Melsano.TelreTo.Site.Entities
{
    public class DocumentSignatureState : RemoteSignatureState
    {
    }
}
