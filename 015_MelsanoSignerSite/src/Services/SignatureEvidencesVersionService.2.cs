namespace Melsano.Signer.Site.Services;

/// <summary>
/// Supplies the evidence format version, independent of platform release numbering.
/// </summary>
public class SignatureEvidencesVersionService : ISignatureEvidencesVersionService
{
    // NOTE: this isnt the platform version
    public string GetVersion()
    {
        return "1.7";
    }
}
