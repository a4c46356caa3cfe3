/*
 * Identifies the application in the Faro settings by name, version and environment.
 */
namespace Melsano.Spa.Api.Configuration
{
    public class ClientFaroAppIdentification
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Environment { get; set; }
    }
}
