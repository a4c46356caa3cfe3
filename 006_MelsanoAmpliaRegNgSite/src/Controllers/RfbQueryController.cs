/*
 * Exposes one POST endpoint, gated by EmitirCertificado, that forwards the request's Cpf, Cnpj and
 * birth date to RfbQueryService and returns its response.
 */
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/rfb-query")]
public class RfbQueryController
{
    private readonly RfbQueryService rfbQueryService;
    public RfbQueryController(RfbQueryService rfbQueryService)
    {
        this.rfbQueryService = rfbQueryService;
    }

    [DocumentedApi]
    [HttpPost]
    [RequirePermission(Permissions.EmitirCertificado)]
    public async Task<RfbQueryResponse> PerformQuery(RfbQueryRequest request)
    {
        // BirthDate arrives as an ISO 8601 string and is parsed by Util.ParseIso8601Date as an
        // argument, so parsing happens before the service call.
        return await this.rfbQueryService.PerformQueryAsync(request.Cpf, Util.ParseIso8601Date(request.BirthDate), request.Cnpj);
    }
}
