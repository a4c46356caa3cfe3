/*
 * Exposes the shared typed order endpoints for CIE certificate parameters under /api/orders/cie;
 * the format attribute tells the base class its format.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

[CertificateFormat(CertificateFormats.CIE)]
[Route("/api/orders/cie")]
public class CieOrdersController : TypedOrdersController<CieCertificateParameters>
{
    public CieOrdersController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
}
