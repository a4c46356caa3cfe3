/*
 * Settings for the face-scan SDK: keys, the asset base URL, the browser SDK version and whether
 * iframe embedding is allowed.
 */
namespace Melsano.FaceTec.Api.Configuration;

public class FaceTecConfigModel
{
    public string? ProductionKey { get; set; }
    public string? DeviceKeyIdentifier { get; set; }
    public string? PublicFaceScanEncryptionKey { get; set; }
    public string? AssetsBaseUrl { get; set; }
    public string? BrowserSdkVersion { get; set; }
    public bool? AllowIframeUsage { get; set; }
}
