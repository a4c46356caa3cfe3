namespace Melsano.Signer.Site.Services;

using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;

/// <summary>
/// Describes where the instance signature certificate is loaded from.
/// </summary>
public class InstanceSignatureCertificateSource
{
    /// <summary>
    /// Source says where the certificate is loaded from, and BlobFolder and BlobName give its blob
    /// location.
    /// </summary>
    public InstanceSignatureCertificateSources Source { get; set; }
    public BlobStorageFolders BlobFolder { get; set; }
    public string BlobName { get; set; }

    public string Password { get; set; }

    public byte[] Certificate { get; set; }
}
