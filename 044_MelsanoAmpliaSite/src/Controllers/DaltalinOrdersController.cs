using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

/// <summary>
/// The format attribute tells the base class this is DALTALIN. All typed endpoints here are rooted at
/// /api/orders/daltalin.
/// </summary>
[CertificateFormat(CertificateFormats.DALTALIN)]
[Route("/api/orders/daltalin")]
public class DaltalinOrdersController : TypedOrdersController<DaltalinCertificateParameters>
{
    public DaltalinOrdersController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
}
