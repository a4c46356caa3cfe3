/*
 * Holds settings shapes: an on/off switch for alerts, a device-audit switch with a scan app URL,
 * and the list of key sizes for certificate types.
 */
namespace Melsano.AmpliaRegNg.Api.Configuration
{
    public class AlertConfigModel
    {
        public bool Enabled { get; set; }
    }
    public class AuditConfigModel
    {
        public bool DeviceAuditEnabled { get; set; }
        public string ScanAppUrl { get; set; }
    }
    public class CertificateTypeConfigModel
    {
        public System.Collections.Generic.List<int> KeySizes { get; set; }
    }
}
