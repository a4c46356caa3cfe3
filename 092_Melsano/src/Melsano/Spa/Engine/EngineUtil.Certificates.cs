using Melsano.Pki;
using Melsano.Spa.Api;

namespace Melsano.Spa.Engine;

public static partial class EngineUtil
{
    /// <summary>
    /// Decodes a certificate sent by a caller; content that is not a certificate is an API error.
    /// </summary>
    public static PKCertificate DecodeExternalCertificate<TErrorCodes>(this byte[] certificateContent)
    {
        try
        {
            return PKCertificate.DecodeWithoutChainLoading(certificateContent);
        }
        catch (Exception ex)
        {
            throw new ApiException<TErrorCodes>(CommonErrorCodes.BadCertificate.Cast<TErrorCodes>(), "The certificate could not be decoded", null, ex);
        }
    }

    /// <summary>
    /// The SHA-256 thumbprint of the certificate, as hexadecimal.
    /// </summary>
    public static string GetCertificateThumbprint(PKCertificate certificate) => ConvertToHexString(certificate.ThumbprintSHA256);
}
