/*
 * Serves PRIVATE_ID orders under /api/orders/private-id; all actions are inherited from the base
 * typed on PrivateIDCertificateParameters.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

[CertificateFormat(CertificateFormats.PRIVATE_ID)]
[Route("/api/orders/private-id")]
public class PrivateIDOrdersController : TypedOrdersController<PrivateIDCertificateParameters>
{
    /// <summary>
    /// Only forwards the service provider to the base.
    /// </summary>
    public PrivateIDOrdersController(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }
}
