/*
 * Hangfire job that creates contacts for an owner from a list of user ids by passing both straight
 * to ContactRepository.CreateContactsAsync, wrapped in BaseJob.RunAsync under a fixed label.
 */
using Hangfire;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

public class CreateContactJob : BaseJob, ICreateContactJob
{
    private ContactRepository contactRepository;
    
    public CreateContactJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, ContactRepository contactRepository)
        : base(loggerFactory, executionLocator)
    {
        this.contactRepository = contactRepository;
    }
    
    public async Task RunAsync(Guid ownerId, List<Guid> usersIds, IJobCancellationToken jct)
    {
        // The Hangfire token is handed to the base wrapper, which calls runAsync with a plain
        // CancellationToken.
        await base.RunAsync("CreateContactJob", jct, ct => runAsync(ownerId, usersIds, ct), true);
    }

    private async Task runAsync(Guid ownerId, List<Guid> usersIds, CancellationToken ct)
    {
        await contactRepository.CreateContactsAsync(ownerId, usersIds);
    }
}
