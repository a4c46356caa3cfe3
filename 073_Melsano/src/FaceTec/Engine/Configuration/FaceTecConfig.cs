using Melsano.FaceTec.Api.Configuration;

namespace Melsano.FaceTec.Engine.Configuration;

/// <summary>
/// Class that represents the FaceTec configuration section in the appsettings.json file.
/// </summary>
public class FaceTecConfig
{
    /// <summary>
    /// Production key obtained from FaceTec dashboard ('client.id=' section in production.txt)
    /// </summary>
    public string ProductionKey { get; set; }
    
    /// <summary>
    /// Device Key Identifier obtained from FaceTec dashboard ('client.deviceKeyIdentifier=' section in production.txt)
    /// </summary>
    public string DeviceKeyIdentifier { get; set; }
    
    /// <summary>
    /// Public Face Scan Encryption Key obtained from FaceTec dashboard ('client.publicfsekey=' section in production.txt)
    /// </summary>
    public string PublicFaceScanEncryptionKey { get; set; }
    
    /// <summary>
    /// Not used, left here just for backwards compatibility
    /// </summary>
    public string ServerUrl { get; set; }
    
    /// <summary>
    /// Not used, left here just for backwards compatibility
    /// </summary>
    public string AuthToken { get; set; }
    
    /// <summary>
    /// If set to true, the GetSessionResult endpoint will return all the data needed to launch the camera,
    /// making it possible to use this backend in an iframe context. 
    /// </summary>
    public bool AllowIframeUsage { get; set; }
    
    /// <summary>
    /// Copies only the key settings and the iframe flag into the API model. ServerUrl and AuthToken
    /// are not carried over, so values set for them in configuration never reach the model.
    /// </summary>
    public FaceTecConfigModel ToModel()
    {
        return new FaceTecConfigModel()
        {
            ProductionKey = this.ProductionKey,
            DeviceKeyIdentifier = this.DeviceKeyIdentifier,
            PublicFaceScanEncryptionKey = this.PublicFaceScanEncryptionKey,
            AllowIframeUsage = this.AllowIframeUsage
        };
    }
}
