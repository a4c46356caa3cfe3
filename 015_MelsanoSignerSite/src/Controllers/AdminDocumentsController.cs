/*
 * Lets an administrator holding ManageSystemConfigs queue a job that reprocesses failed document
 * expirations for a blob container key, and returns the string the scheduler gives back.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// Document administration API endpoints.
/// </summary>
[ApiController]
[Route("api/admin/documents")]
public class AdminDocumentsController(
    BusinessService businessService,
    IJobScheduler jobScheduler) : BusinessController(businessService)
{
    /// <summary>
    /// This field is initialized from the primary constructor parameter of the same name; the
    /// action reads the field.
    /// </summary>
    IJobScheduler jobScheduler = jobScheduler;

    /// <summary>
    /// Reprocess all document expirations jobs registered by 'blobKey'.
    /// </summary>
    /// <param name="blobKey">Blob container key.</param>
    [HttpPost("reprocess-failed-expirations")]
    [RequirePermission(Permissions.ManageSystemConfigs)]
    public string ReprocessFailedExpirations([FromBody] string blobKey)
    {
        // The lambda describes the job call for the scheduler rather than running it in this
        // request. JobCancellationToken.Null fills the token argument at enqueue time.
        return jobScheduler.Enqueue<IReprocessFailedDocumentExpirationsJob>(
            j => j.RunAsync(blobKey, JobCancellationToken.Null));
    }
}
