/*
 * Pairs the created key string with the ApplicationKeyModel that describes it.
 */
namespace Melsano.Spa.Api.ApplicationKeys
{
    public class CreateApplicationApiKeyResponse
    {
        public string Key { get; set; }
        public ApplicationKeyModel Info { get; set; }
    }
}
