/*
 * Describes one service entry: a string id, a name, a link, a logo link, a description, and
 * whether the service is external.
 */
namespace CyvoNex.Cadastro.Api.Services
{
    public class ServiceModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string LogoUrl { get; set; }
        public bool IsExternal { get; set; }
        public string Description { get; set; }
    }
}
