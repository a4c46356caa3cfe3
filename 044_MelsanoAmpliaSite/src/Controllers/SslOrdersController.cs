/*
 * Exposes the shared typed order endpoints for SSL certificate parameters under /api/orders/ssl,
 * tagged with that format.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

[CertificateFormat(CertificateFormats.SSL)]
[Route("/api/orders/ssl")]
public class SslOrdersController : TypedOrdersController<SslCertificateParameters>
{
    public SslOrdersController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
}
