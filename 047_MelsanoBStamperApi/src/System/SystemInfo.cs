/*
 * Reports the product name and version as nullable strings.
 */
namespace Melsano.BStamper.Api.System
{
    public class SystemInfo
    {
        public string? ProductName { get; set; }
        public string? ProductVersion { get; set; }
    }
}
