using System.Threading.Tasks;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.SignatureInspection;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers;

[ApiController]
[Route("api/signature-inspection")]
public class SignatureInspectionController(
    SignatureInspectionService signatureInspectionService,
    SecurityContextService securityContextService
) : ControllerBase
{
    /// <summary>
    /// Inspects a signed document and returns information about its signatures.
    /// </summary>
    [DocumentedApi]
    [RequirePermission(Permissions.ValidateSignatures)]
    [HttpPut]
    public async Task<InspectSignatureResponse> InspectSignature(InspectSignatureRequest request)
    {
        // We need to resolve the trust arbitrator beforehand, so we can use the `SecurityContextSpecifier` contained in
        // the request to create it.
        var trustArbitrator = await securityContextService.GetTrustArbitratorForRequestAsync(
            request.SecurityContextId
        );

        // The inspection uses the trust arbitrator resolved from the requested security context,
        // so the same document can validate differently under different contexts.
        var validationResults = await signatureInspectionService.InspectSignatureAsync(
            request,
            trustArbitrator);

        return validationResults;
    }
}
