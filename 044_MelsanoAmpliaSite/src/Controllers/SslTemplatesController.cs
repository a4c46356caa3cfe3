/*
 * Serves the typed template endpoints for the SSL format under /api/templates/ssl, with all
 * behavior inherited from TypedTemplatesController.
 */
namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services;

[CertificateFormat(CertificateFormats.SSL)]
[Route("/api/templates/ssl")]
public class SslTemplatesController(
	BusinessService businessService,
	IAuthorizationService auth,
	ModelConverter modelConverter) : TypedTemplatesController<SslTemplateParameters>(businessService, auth,
	modelConverter)
{
}
