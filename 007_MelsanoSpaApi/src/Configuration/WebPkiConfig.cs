/*
 * Holds the License and Brand strings for the WebPki client setting.
 */
namespace Melsano.Spa.Api.Configuration
{
    public class WebPkiConfig
    {
        public string License { get; set; }
        public string Brand { get; set; }
    }
}
