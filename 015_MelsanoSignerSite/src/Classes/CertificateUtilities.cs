using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Spa.Engine;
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
    /// Decodes a certificate received from outside (request or remote store) through the engine's
    /// external decode: content that is no certificate becomes the API's bad-certificate error.
    /// </summary>
    public static PKCertificate DecodePKCertificateExternal(byte[] content, ExceptionBuilder exception)
        => content.DecodeExternalCertificate<ErrorCodes>();
}
