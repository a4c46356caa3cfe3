namespace Melsano.AmpliaRegNg.Api.Devices
{
    /// <summary>
    /// Where the last audit scan of a device's workstation can be exported from.
    /// </summary>
    public class DeviceAuditReportResponse
    {
        public string ExportUrl { get; set; }
    }
}
