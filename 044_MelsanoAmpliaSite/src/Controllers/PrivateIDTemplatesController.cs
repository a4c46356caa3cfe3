/*
 * Serves the typed template endpoints for the PrivateID format under /api/templates/private-id,
 * with all behavior inherited from TypedTemplatesController.
 */
namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services;

[CertificateFormat(CertificateFormats.PrivateID)]
[Route("/api/templates/private-id")]
public class PrivateIDTemplatesController(
	BusinessService businessService,
	IAuthorizationService auth,
	ModelConverter modelConverter) : TypedTemplatesController<PrivateIDTemplateParameters>(businessService, auth,
	modelConverter)
{
}
