using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

/// <summary>
/// The format attribute tells the base class this is DALTALIN_CA. All typed endpoints here are rooted at
/// /api/orders/daltalin-ca.
/// </summary>
[CertificateFormat(CertificateFormats.DALTALIN_CA)]
[Route("/api/orders/daltalin-ca")]
public class DaltalinCAOrdersController : TypedOrdersController<DaltalinCACertificateParameters>
{
    public DaltalinCAOrdersController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
}
