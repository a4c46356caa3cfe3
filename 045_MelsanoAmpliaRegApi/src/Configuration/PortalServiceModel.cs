/*
 * Describes one portal service entry by name, public and private URLs, and logo URL.
 */
namespace Melsano.AmpliaReg.Api.Configuration
{
    public class PortalServiceModel
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string PrivateUrl { get; set; }
        public string LogoUrl { get; set; }
    }
}
