/*
 * Serves the typed template endpoints for the PKICaboVerde format under
 * /api/templates/pki-cabo-verde, with all behavior inherited from TypedTemplatesController.
 */
namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services;

[CertificateFormat(CertificateFormats.PKICaboVerde)]
[Route("/api/templates/pki-cabo-verde")]
public class PkiCaboVerdeTemplatesController(
	BusinessService businessService,
	IAuthorizationService auth,
	ModelConverter modelConverter) : TypedTemplatesController<PkiCaboVerdeTemplateParameters>(businessService, auth,
	modelConverter)
{
}
