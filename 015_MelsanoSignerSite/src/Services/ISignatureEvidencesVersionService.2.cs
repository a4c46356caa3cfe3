/*
 * Supplies the version string for signature evidences.
 */
namespace Melsano.Signer.Site.Services;

public interface ISignatureEvidencesVersionService
{
    string GetVersion();
}
