/*
 * Returns only the newly generated secret string.
 */
namespace Melsano.Psc.Api.PscApplication
{
    public class GeneratePscApplicationNewSecretResponse
    {
        public string Secret { get; set; }
    }
}
