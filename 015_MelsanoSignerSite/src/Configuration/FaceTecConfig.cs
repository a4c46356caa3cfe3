/*
 * Holds the FaceTec settings: the production and device keys, the public face-scan encryption key
 * and the server URL.
 */
namespace Melsano.Signer.Site.Configuration;

public class FaceTecConfig
{
    public string ProductionKey { get; set; }
    public string DeviceKeyIdentifier { get; set; }
    public string PublicFaceScanEncryptionKey { get; set; }
    public string ServerUrl { get; set; }
}
