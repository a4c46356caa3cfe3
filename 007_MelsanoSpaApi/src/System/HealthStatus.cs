/*
 * Health of one named server; IsHealthy is nullable, so it may be left null.
 */
namespace Melsano.Spa.Api.System
{
    public class HealthStatus
    {
        public string ServerName { get; set; }
        public bool? IsHealthy { get; set; }
    }
}
