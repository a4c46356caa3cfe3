/*
 * Builds the image bytes of an authentication's visual representation from a name, identifier,
 * profile, document key and logo.
 */
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services
{
    public interface IAuthenticationSignatureHelper
    {
        byte[] GetAuthenticationVisualRepresentationImage(string name, string identifier, AuthenticationProfile authProfile, string documentKey, byte[] logo);
    }
}
