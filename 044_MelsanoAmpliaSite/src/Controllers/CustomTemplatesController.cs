/*
 * Serves the typed template endpoints for the Custom format under /api/templates/custom, with all
 * behavior inherited from TypedTemplatesController.
 */
namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services;

[CertificateFormat(CertificateFormats.Custom)]
[Route("/api/templates/custom")]
public class CustomTemplatesController(
	BusinessService businessService,
	IAuthorizationService auth,
	ModelConverter modelConverter) : TypedTemplatesController<CustomTemplateParameters>(businessService, auth,
	modelConverter)
{
}
