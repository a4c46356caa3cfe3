using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

/// <summary>
/// Binds this controller to the DALVANEX format and its parameter type; all order handling lives in
/// the generic base.
/// </summary>
[CertificateFormat(CertificateFormats.DALVANEX)]
[Route("/api/orders/dalvanex")]
public class DalvanexOrdersController : TypedOrdersController<DalvanexCertificateParameters>
{
    public DalvanexOrdersController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
}
