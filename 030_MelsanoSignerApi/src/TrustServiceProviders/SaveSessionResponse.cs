/*
 * Response carrying the saved session as a single string.
 */
namespace Melsano.Signer.Api.TrustServiceProviders
{
    public class SaveSessionResponse
    {
        public string Session { get; set; }
    }
}
