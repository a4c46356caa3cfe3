namespace Melsano.Amplia.Site.Controllers;

using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services;

/// <summary>
/// This attribute supplies Format to the base controller and must match DaltalinCATemplateParameters
/// below.
/// </summary>
[CertificateFormat(CertificateFormats.DALTALIN_CA)]
[Route("/api/templates/daltalin-ca")]
public class DaltalinCATemplatesController(
	BusinessService businessService,
	IAuthorizationService auth,
	ModelConverter modelConverter) : TypedTemplatesController<DaltalinCATemplateParameters>(businessService, auth,
	modelConverter)
{
}
