/*
 * Request naming a device action type together with a reason text.
 */
namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceActionRequest
    {
        public string Reason { get; set; }

        public DeviceActionTypes Type { get; set; }
    }
}
