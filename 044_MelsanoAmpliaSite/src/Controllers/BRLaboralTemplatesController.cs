/*
 * Serves the typed template endpoints for the BRLaboral format under /api/templates/br-laboral,
 * with all behavior inherited from TypedTemplatesController.
 */
namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services;

[CertificateFormat(CertificateFormats.BRLaboral)]
[Route("/api/templates/br-laboral")]
public class BRLaboralTemplatesController(
	BusinessService businessService,
	IAuthorizationService auth,
	ModelConverter modelConverter) : TypedTemplatesController<BRLaboralTemplateParameters>(businessService, auth,
	modelConverter)
{
}
