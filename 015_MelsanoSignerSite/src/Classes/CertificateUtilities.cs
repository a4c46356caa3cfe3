using Melsano.Pki;
using Melsano.Signer.Api;
using System;

namespace Melsano.Signer.Site.Business.Util;

/// <summary>
/// Certificate helpers shared by the signature, terms-of-use and certificate paths.
/// </summary>
public static class CertificateUtilities
{
    /// <summary>
    /// ICP-Brasil certificates carry the ICP-Brasil subject alternative name fields that classify
    /// the holder as a person, a company or an application.
    /// </summary>
    public static bool IsIcpBrasil(PKCertificate certificate)
    {
        var fields = certificate?.PkiBrazil;
        return fields != null && (fields.IsPessoaFisica || fields.IsPessoaJuridica || fields.IsAplicacao);
    }

    /// <summary>
    /// Decodes a certificate received from outside (request or remote store); content that is no
    /// certificate becomes an API error instead of a PKI exception.
    /// </summary>
    public static PKCertificate DecodePKCertificateExternal(byte[] content, ExceptionBuilder exception)
    {
        try
        {
            return PKCertificate.Decode(content);
        }
        catch (Exception ex)
        {
            throw exception.Api(ex, ErrorCodes.InvalidUploadedFile);
        }
    }
}
