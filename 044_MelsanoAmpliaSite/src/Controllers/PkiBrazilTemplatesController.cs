/*
 * Serves the typed template endpoints for the PKIBrazil format under api/templates/pki-brazil,
 * with all behavior inherited from TypedTemplatesController.
 */
namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services;

[CertificateFormat(CertificateFormats.PKIBrazil)]
[Route("api/templates/pki-brazil")]
public class PkiBrazilTemplatesController(
	BusinessService businessService,
	IAuthorizationService auth,
	ModelConverter modelConverter) : TypedTemplatesController<PkiBrazilTemplateParameters>(businessService, auth,
	modelConverter)
{
}
