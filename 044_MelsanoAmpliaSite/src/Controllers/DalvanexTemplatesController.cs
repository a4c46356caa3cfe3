namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services;

/// <summary>
/// This attribute supplies Format to the base controller and must match DalvanexTemplateParameters
/// below.
/// </summary>
[CertificateFormat(CertificateFormats.DALVANEX)]
[Route("/api/templates/dalvanex")]
public class DalvanexTemplatesController(
	BusinessService businessService,
	IAuthorizationService auth,
	ModelConverter modelConverter) : TypedTemplatesController<DalvanexTemplateParameters>(businessService, auth,
	modelConverter)
{
}
