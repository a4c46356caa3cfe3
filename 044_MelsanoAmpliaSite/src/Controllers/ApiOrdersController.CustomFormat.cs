/*
 * Serves CUSTOM certificate orders under /api/orders/custom; every action is inherited from the
 * generic base typed on CustomCertificateParameters.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

[CertificateFormat(CertificateFormats.CUSTOM)]
[Route("/api/orders/custom")]
public class CustomOrdersController : TypedOrdersController<CustomCertificateParameters>
{
    /// <summary>
    /// Only forwards the service provider to the base.
    /// </summary>
    public CustomOrdersController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
}
