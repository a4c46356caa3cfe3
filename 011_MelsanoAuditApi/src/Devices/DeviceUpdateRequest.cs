/*
 * Update request with only the base name and type, so it cannot carry vendor or product
 * identifiers.
 */
namespace Melsano.Audit.Api.Devices
{
    public class DeviceUpdateRequest : DeviceBaseRequest
    {
    }
}
