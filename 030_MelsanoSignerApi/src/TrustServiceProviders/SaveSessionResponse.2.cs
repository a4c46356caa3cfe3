/*
 * Returns the session identifier string once a session is saved.
 */
namespace Melsano.Signer.Api.TrustServiceProviders
{
    public class SaveSessionResponse
    {

        public string Session { get; set; }
   
    }
}
