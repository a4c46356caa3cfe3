/*
 * Serves the typed template endpoints for the CIE format under /api/templates/cie, with all
 * behavior inherited from TypedTemplatesController.
 */
namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services;

[CertificateFormat(CertificateFormats.CIE)]
[Route("/api/templates/cie")]
public class CieTemplatesController(
	BusinessService businessService,
	IAuthorizationService auth,
	ModelConverter modelConverter) : TypedTemplatesController<CieTemplateParameters>(businessService, auth,
	modelConverter)
{
}
