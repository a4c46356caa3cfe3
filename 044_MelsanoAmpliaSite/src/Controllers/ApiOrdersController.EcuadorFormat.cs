using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

/// <summary>
/// Binds this controller to ECUADOR_CYDETOR; its route segment is "cydetor", which differs from the format
/// name.
/// </summary>
[CertificateFormat(CertificateFormats.ECUADOR_CYDETOR)]
[Route("/api/orders/cydetor")]
public class EcuadorCydetorOrdersController : TypedOrdersController<EcuadorCydetorCertificateParameters>
{
    public EcuadorCydetorOrdersController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
}
