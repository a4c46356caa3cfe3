namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services;

/// <summary>
/// This attribute supplies Format to the base controller and must match
/// EcuadorCydetorTemplateParameters below.
/// </summary>
[CertificateFormat(CertificateFormats.EcuadorCYDETOR)]
[Route("/api/templates/cydetor")]
public class EcuadorCydetorTemplatesController(
	BusinessService businessService,
	IAuthorizationService auth,
	ModelConverter modelConverter) : TypedTemplatesController<EcuadorCydetorTemplateParameters>(businessService, auth,
	modelConverter)
{
}
