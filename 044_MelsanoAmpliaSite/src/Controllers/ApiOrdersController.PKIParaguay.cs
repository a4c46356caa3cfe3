/*
 * Serves PKI_PARAGUAY orders under /api/orders/pki-paraguay; the generic base, typed on
 * PkiParaguayCertificateParameters, supplies all actions.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

[CertificateFormat(CertificateFormats.PKI_PARAGUAY)]
[Route("/api/orders/pki-paraguay")]
public class PkiParaguayOrdersController : TypedOrdersController<PkiParaguayCertificateParameters>
{
    /// <summary>
    /// Only forwards the service provider to the base.
    /// </summary>
    public PkiParaguayOrdersController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
}
