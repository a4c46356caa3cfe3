/*
 * Holds product name and product version as plain strings.
 */
namespace FendaVan.Servicos.Api.System
{
    public class SystemInfo
    {
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
    }
}
