/*
 * Full device model, with exactly the fields of DeviceSummary.
 */
namespace Melsano.Audit.Api.Devices
{
    public class DeviceModel : DeviceSummary
    {
    }
}
