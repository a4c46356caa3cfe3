/*
 * Implements the version service by always returning the fixed string "1.10".
 */
namespace Melsano.Signer.Site.Services
{
    public class SignatureEvidencesVersionService : ISignatureEvidencesVersionService
    {
        public string GetVersion()
        {
            return "1.10";
        }
    }
}
