/*
 * Serves the typed template endpoints for the PKIParaguay format under
 * /api/templates/pki-paraguay, with all behavior inherited from TypedTemplatesController.
 */
namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services;

[CertificateFormat(CertificateFormats.PKIParaguay)]
[Route("/api/templates/pki-paraguay")]
public class PkiParaguayTemplatesController(
	BusinessService businessService,
	IAuthorizationService auth,
	ModelConverter modelConverter) : TypedTemplatesController<PkiParaguayTemplateParameters>(businessService, auth,
	modelConverter)
{
}
