/*
 * Creates contacts for one owner from a list of user ids as a background job. Both values go
 * straight to the contact repository, inside the base job wrapper, under the fixed label
 * "CreateContactJob".
 */
using Hangfire;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs
{
	public class CreateContactJob : BaseJob, ICreateContactJob
	{
		private ContactRepository contactRepository;

		public CreateContactJob(ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			ContactRepository contactRepository)
			: base(loggerFactory, executionLocator)
		{
			this.contactRepository = contactRepository;
		}

		public async Task RunAsync(Guid ownerId, List<Guid> usersIds, IJobCancellationToken jct) => await base.RunAsync("CreateContactJob", jct,
			async (ct) =>
			{
				await runAsync(ownerId, usersIds, ct);
			}, true);

		private async Task runAsync(Guid ownerId, List<Guid> usersIds, CancellationToken ct)
		{
			// Any handling of duplicates or an empty list is left to the repository.
			await contactRepository.CreateContactsAsync(ownerId, usersIds);
		}
	}
}
