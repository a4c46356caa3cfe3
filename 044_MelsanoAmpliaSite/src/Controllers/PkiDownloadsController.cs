/*
 * Publishes CA material on fixed GET routes: revocation lists as .crl, CA certificates as DER .cer
 * or PEM .txt, and certificate chains as PKCS#7 .p7b. Each name is the URL segment before the
 * extension and is looked up through the CRL or CA certificate accessor. An empty name or a null
 * lookup result yields 404.
 */
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

/// <summary>
/// Hidden from API documentation and open to unauthenticated callers.
/// </summary>
[ApiExplorerSettings(IgnoreApi = true)]
[AllowAnonymous]
[AllowHttp]
public class PkiDownloadsController : Controller
{
    readonly ICrlAccessor crlAccessor;
    readonly CACertificateAccessor caCertAccessor;

    public PkiDownloadsController(ICrlAccessor crlAccessor, CACertificateAccessor caCertAccessor)
    {
        this.crlAccessor = crlAccessor;
        this.caCertAccessor = caCertAccessor;
    }

    [HttpGet("/crls/{name}.crl")]
    public async Task<IActionResult> GetCrl(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return NotFound();
        }
        var crl = await crlAccessor.GetAsync(name);
        if (crl == null)
        {
            return NotFound();
        }
        // The accessor's bytes are returned unchanged, with the CRL media type.
        return File(
            crl,
            "application/pkix-crl"
        );
    }

    [HttpGet("/certs/{name}.cer")]
    public async Task<IActionResult> GetCertDer(string name)
    {
        return await getCertAsync(name, false);
    }

    [HttpGet("/certs/{name}.txt")]
    public async Task<IActionResult> GetCertPlainText(string name)
    {
        return await getCertAsync(name, true);
    }

    [HttpGet("/certs/{name}.p7b")]
    public async Task<IActionResult> GetCertChain(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return NotFound();
        }
        var cert = await caCertAccessor.GetChainAsync(name);
        if (cert == null)
        {
            return NotFound();
        }
        return File(
            cert,
            "application/pkcs7-mime"
        );
    }

    /// <summary>
    /// Shared by the .cer and .txt routes; plainText picks PEM text over raw DER bytes.
    /// </summary>
    async Task<IActionResult> getCertAsync(string name, bool plainText)
    {
        if (string.IsNullOrEmpty(name))
        {
            return NotFound();
        }
        var cert = await caCertAccessor.GetAsync(name);
        if (cert == null)
        {
            return NotFound();
        }
        // PEM is ASCII text, so ASCII encoding turns the armored string into the response body.
        byte[] content = plainText ? System.Text.Encoding.ASCII.GetBytes(PkiUtil.EncodePem(PemObjects.PKCertificate, cert)) : cert;
        return File(
            content,
            plainText ? "text/plain" : "application/pkix-cert"
        );
    }
}
