/*
 * Decrypt request; adds nothing to the fields of BaseEncryptionRequest.
 */
namespace Melsano.WebPki.CommonApi
{
    public class DecryptRequest : BaseEncryptionRequest
    {
    }
}
