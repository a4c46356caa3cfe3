/*
 * Lets a system-config admin queue a background job that reprocesses failed document expirations
 * for a given blob key, and returns the new job's id.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Jobs;
using Melsano.Spa.Engine.Services;
using Hangfire;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers;

[ApiController]
[Route("api/admin/documents")]
public class AdminDocumentsController : BusinessController
{
    private IJobScheduler jobScheduler;

    public AdminDocumentsController(
        BusinessService businessService,
        IJobScheduler jobScheduler
    ) : base(businessService)
    {
        this.jobScheduler = jobScheduler;
    }


    [HttpPost("reprocess-failed-expirations")]
    [RequirePermission(Permissions.ManageSystemConfigs)]
    public string ReprocessFailedExpirations([FromBody] string blobKey)
    {
        // The action does not wait for the job, so the scheduler's id is the only response.
        // JobCancellationToken.Null stands in for the token inside the job expression.
        var id = jobScheduler.Enqueue<IReprocessFailedDocumentExpirationsJob>(j => j.RunAsync(blobKey, JobCancellationToken.Null));

        return id;
    }
}
