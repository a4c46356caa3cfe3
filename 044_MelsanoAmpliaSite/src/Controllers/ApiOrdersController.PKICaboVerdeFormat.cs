/*
 * Serves CA_PKI_CABO_VERDE orders under /api/orders/pki-cabo-verde through the generic base typed
 * on PkiCaboVerdeCertificateParameters.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

/// <summary>
/// ApiController makes the framework answer invalid model state with 400 before an action runs.
/// </summary>
[ApiController]
[CertificateFormat(CertificateFormats.CA_PKI_CABO_VERDE)]
[Route("/api/orders/pki-cabo-verde")]
public class PkiCaboVerdeOrdersController : TypedOrdersController<PkiCaboVerdeCertificateParameters>
{
    public PkiCaboVerdeOrdersController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
}
