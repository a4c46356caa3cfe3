/*
 * Nullable bag of device, app and client connection details that both server response types carry
 * as AdditionalSessionData; any property may be missing, so readers must handle null.
 */
namespace Melsano.FaceTec.Engine
{
    public class FaceTecAdditionalSessionData
    {
        public bool? IsAdditionalDataPartiallyIncomplete { get; set; }

        public string? Platform { get; set; }

        public string? AppID { get; set; }

        public string? InstallationID { get; set; }

        public string? DeviceModel { get; set; }

        public string? DeviceSDKVersion { get; set; }

        public string? SessionID { get; set; }

        public string? UserAgent { get; set; }

        public string? IpAddress { get; set; }
    }
}
