using Melsano.TelreTo.Site;

namespace Melsano.Pki.Cades;

public static class CadesSignerExtensions
{
    /// <summary>
    /// Gets the bytes to sign and the digest algorithm URI according to the signature format of the signer.
    /// </summary>
    /// <param name="signer">The signer.</param>
    /// <returns>An instance of <see cref="RemoteSignatureParameters"/> containing the bytes to sign and the digest algorithm URI.</returns>
    public static RemoteSignatureParameters GetToSign(this CadesSigner signer)
    {
        // The signature algorithm comes from the signer's own format, so the returned parameters
        // always match what the signer will accept.
        var bytesToSign = signer.GenerateToSignBytes(out var signatureAlgorithm);
        return RemoteSignatureParameters.CreateFromToSignData(bytesToSign, signatureAlgorithm);
    }
}
