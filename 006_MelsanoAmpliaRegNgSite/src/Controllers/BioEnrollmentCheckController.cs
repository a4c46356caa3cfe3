/*
 * Answers whether a CPF is already enrolled in PSBio, for callers with CreateOrder permission. It
 * refuses when order configuration selects another biometric collection type.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/bio-enrollment-check")]
public class BioEnrollmentCheckController(
    IOptions<OrderConfig> orderConfig,
    INorletraPSBioService norletraPSBioService)
{
    private readonly IOptions<OrderConfig> orderConfig = orderConfig;
    private readonly INorletraPSBioService norletraPSBioService = norletraPSBioService;

    [DocumentedApi]
    [RequirePermission(Api.Permissions.CreateOrder)]
    [HttpPost]
    public async Task<CheckBioEnrollmentResponse> CheckBioEnrollment(CheckBioEnrollmentRequest request)
    {
        // Any BiometricCollectionType other than PSBio raises ApiException with
        // PSBioIntegrationIsDisabled before the PSBio service is contacted.
        if (orderConfig.Value.BiometricCollectionType != BiometricCollectionTypes.PSBio)
        {
            throw new Classes.ApiException(ErrorCodes.PSBioIntegrationIsDisabled, "PSBio integration is disabled");
        }

        var res = await norletraPSBioService.CpfExistsWithSourceAsync(request.Cpf);

        // Only the Result flag of the service response reaches the caller as IsEnrolled; any other
        // data it carries is dropped.
        return new CheckBioEnrollmentResponse { IsEnrolled = res.Result };
    }
}
