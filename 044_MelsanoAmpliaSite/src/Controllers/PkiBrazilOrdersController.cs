/*
 * Exposes the shared typed order endpoints for PkiBrazil certificate parameters under
 * api/orders/pki-brazil, tagged with that format.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

[CertificateFormat(CertificateFormats.PkiBrazil)]
[Route("api/orders/pki-brazil")]
public class PkiBrazilOrdersController : TypedOrdersController<PkiBrazilCertificateParameters>
{
    public PkiBrazilOrdersController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
}
