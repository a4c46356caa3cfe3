/*
 * Groups a theme choice with the services configuration for the client.
 */
using CyvoNex.Cadastro.Api.Services;

namespace CyvoNex.Cadastro.Api.Configuration
{
    public class ClientConfiguration
    {
        public Themes Theme { get; set; }
        public ServicesConfigurationModel Services { get; set; }
    }
}
