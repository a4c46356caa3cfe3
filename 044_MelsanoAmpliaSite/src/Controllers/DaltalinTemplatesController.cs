namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services;

/// <summary>
/// This attribute supplies Format to the base controller and must match DaltalinTemplateParameters
/// below.
/// </summary>
[CertificateFormat(CertificateFormats.DALTALIN)]
[Route("/api/templates/daltalin")]
public class DaltalinTemplatesController(
	BusinessService businessService,
	IAuthorizationService auth,
	ModelConverter modelConverter) : TypedTemplatesController<DaltalinTemplateParameters>(businessService, auth,
	modelConverter)
{
}
