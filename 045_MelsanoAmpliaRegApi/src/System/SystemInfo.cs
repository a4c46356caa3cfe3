/*
 * Carries the product name and version strings.
 */
namespace Melsano.AmpliaReg.Api.System
{
    public class SystemInfo
    {
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
    }
}
