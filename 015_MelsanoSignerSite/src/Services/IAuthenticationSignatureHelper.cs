/*
 * Renders an image from a name, an identifier, a profile, a document key and logo bytes, and
 * returns it as raw bytes.
 */
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services;

public interface IAuthenticationSignatureHelper
{
    byte[] GetAuthenticationVisualRepresentationImage(string name, string identifier, AuthenticationProfile authProfile, string documentKey, byte[] logo);
}
