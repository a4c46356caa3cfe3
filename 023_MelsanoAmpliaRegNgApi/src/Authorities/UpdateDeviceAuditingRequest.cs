/*
 * Request body carrying one switch that turns device auditing on or off.
 */
namespace Melsano.AmpliaRegNg.Api.Authorities
{
    public class UpdateDeviceAuditingRequest
    {
        public bool Enable { get; set; }
    }
}
