/*
 * Holds one boolean per device action (enable, approve, disable, suspend, cancel), and
 * DeviceSummary exposes it through its Permissions property.
 */
namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceActionPermissions
    {
        public bool Enable { get; set; }
        public bool Approve { get; set; }
        public bool Disable { get; set; }
        public bool Suspend { get; set; }
        public bool Cancel { get; set; }
    }
}
