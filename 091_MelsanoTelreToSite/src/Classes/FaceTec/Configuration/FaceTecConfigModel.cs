/*
 * Client configuration values returned by GetConfigAsync. All are strings except AllowIframeUsage,
 * which is nullable so that an unset value can be told apart from false.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Configuration;

public class FaceTecConfigModel
{
    public string ProductionKey { get; set; }
    public string DeviceKeyIdentifier { get; set; }
    public string PublicFaceScanEncryptionKey { get; set; }
    public string AssetsBaseUrl { get; set; }
    public string BrowserSdkVersion { get; set; }
    public bool? AllowIframeUsage { get; set; }
}
