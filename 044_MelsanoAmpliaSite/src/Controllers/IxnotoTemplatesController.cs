namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services;

/// <summary>
/// This attribute supplies Format to the base controller and must match IxnotoTemplateParameters
/// below.
/// </summary>
[CertificateFormat(CertificateFormats.Ixnoto)]
[Route("/api/templates/ixnoto")]
public class IxnotoTemplatesController(
	BusinessService businessService,
	IAuthorizationService auth,
	ModelConverter modelConverter) : TypedTemplatesController<IxnotoTemplateParameters>(businessService, auth,
	modelConverter)
{
}
