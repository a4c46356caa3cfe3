/*
 * Issues timestamps through the shared timestamp service over three routes, all under the
 * class-level ApiAccess permission attribute. The raw route reads the request body as bytes and
 * returns the encoded reply the service produces. The two JSON routes convert a digest model into
 * a PKI request, then map the issued timestamp into a response model. Each route fills exactly one
 * slot of TimestampParameters, either the raw request or the converted one, and leaves the other
 * null.
 */
using Melsano.Commons;
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.Timestamp;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

using _modelconv = Melsano.TelreTo.Site.Services.ModelConverter;
using _pkiconv = Melsano.TelreTo.Site.Services.PkiModelConverter;

namespace Melsano.TelreTo.Site.Controllers;

[ApiController]
[RequirePermission(Permissions.ApiAccess, false)]
public class TimestampController : ControllerBase
{
    private TimestampService timestampService;
    private _modelconv modelconv;
    private _pkiconv pkiconv;

    public TimestampController(TimestampService timestampService, _modelconv mc, _pkiconv pmc)
    {
        this.timestampService = timestampService;
        this.modelconv = mc;
        this.pkiconv = pmc;
    }

    #region MVC-related endpoints

    /// <summary>
    /// Because identifier is optional, both /tsp and /tsp/{identifier} match, and the service
    /// receives null in the first case.
    /// </summary>
    [HttpPost("~/tsp/{identifier?}")]
    [TransactionLimiting(TransactionTypesV2.Timestamp)]
    public async Task<IActionResult> IssueTsp(string? identifier)
    {
        // The whole body is copied into memory because the service takes the request as a byte
        // array. The using declaration disposes the stream when the action returns.
        using var ms = new System.IO.MemoryStream();
        await Request.Body.CopyToAsync(ms);
        var request = ms.ToArray();

        // With throwExceptions false, a refused request still yields a reply for the client to read
        // instead of an exception.
        var result = await this.timestampService.IssueTimestampAsync(identifier, new TimestampParameters(null, request), throwExceptions: false);
        return this.File(result.Response, "application/timestamp-reply");
    }

    #endregion // MVC-related endpoints

    #region API endpoints (v1)

    [HttpPost("Api/TimestampPlans/{identifier}/Issue")]
    [TransactionLimiting(TransactionTypesV2.Timestamp)]
    [DocumentedApi]
    public Task<TimestampIssueResponse> IssueApi(string? identifier, DigestAlgorithmAndValueModel request)
        => this.issueApiAsync(identifier, request);

    #endregion // API endpoints (v1)

    #region API endpoints (v2)

    /// <summary>
    /// The v2 action differs from v1 only in its route, where identifier is optional. Both delegate
    /// to issueApiAsync, so their behaviour stays identical.
    /// </summary>
    [HttpPost("api/tsp/{identifier?}")]
    [TransactionLimiting(TransactionTypesV2.Timestamp)]
    [DocumentedApi]
    public Task<TimestampIssueResponse> IssueApiV2(string? identifier, DigestAlgorithmAndValueModel request)
        => this.issueApiAsync(identifier, request);

    private async Task<TimestampIssueResponse> issueApiAsync(string? identifier, DigestAlgorithmAndValueModel request)
    {
        // Only the converted PKI request is passed on, and the raw-bytes slot of
        // TimestampParameters stays null, unlike IssueTsp.
        var pkiReq = this.pkiconv.ToPki(request);

        // With throwExceptions true a failure surfaces as an exception, so a successful result is
        // expected to carry a timestamp, as the next line assumes.
        var result = await this.timestampService.IssueTimestampAsync(identifier, new TimestampParameters(pkiReq, null), throwExceptions: true);

        return new TimestampIssueResponse
        {
            EncodedValue = result.Timestamp!.EncodedValue,
            Info = this.modelconv.ToModel(result.Timestamp),
        };
    }

    #endregion // API endpoints (v2)
}
