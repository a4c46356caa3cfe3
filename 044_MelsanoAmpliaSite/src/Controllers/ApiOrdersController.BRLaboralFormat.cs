/*
 * Serves BR_LABORAL certificate orders under /api/orders/br-laboral; every order action comes from
 * the generic base typed on BRLaboralCertificateParameters.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

[CertificateFormat(CertificateFormats.BR_LABORAL)]
[Route("/api/orders/br-laboral")]
public class BRLaboralOrdersController : TypedOrdersController<BRLaboralCertificateParameters>
{
    /// <summary>
    /// Only hands the service provider to the base.
    /// </summary>
    public BRLaboralOrdersController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
}
