using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

/// <summary>
/// Binds this controller to the IXNOTO format; order actions come from the base class typed on its
/// parameters.
/// </summary>
[CertificateFormat(CertificateFormats.IXNOTO)]
[Route("/api/orders/ixnoto")]
public class IxnotoOrdersController : TypedOrdersController<IxnotoCertificateParameters>
{
    public IxnotoOrdersController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
}
