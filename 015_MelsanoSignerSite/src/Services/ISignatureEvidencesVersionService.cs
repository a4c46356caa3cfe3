/*
 * Supplies a version string synchronously, without inputs.
 */
namespace Melsano.Signer.Site.Services
{
    public interface ISignatureEvidencesVersionService
    {
        string GetVersion();
    }
}
