/*
 * Completes a signature pendency in the background: Enqueue hands Hangfire a fire-and-forget job.
 * The run loads the pendency and its signature, switches the request context to the document's
 * subscription and calls the business service.
 */
using Hangfire;
using Melsano.TelreTo.Site.Business;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;
using BaseJob = Melsano.Spa.Engine.Jobs.BaseJob;

namespace Melsano.TelreTo.Site.Jobs;

public class CompleteSignatureJob : BaseJob
{
	private readonly EntitiesRepository entitiesRepository;
	private readonly BusinessService businessService;
	private readonly RequestContext requestContext;

	public CompleteSignatureJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			EntitiesRepository entitiesRepository,
			BusinessService businessService,
			RequestContext requestContext) : base(loggerFactory, executionLocator)
	{
		this.entitiesRepository = entitiesRepository;
		this.businessService = businessService;
		this.requestContext = requestContext;
	}

	public static void Enqueue(int pendencyId)
	{
		BackgroundJob.Enqueue<CompleteSignatureJob>(j => j.RunAsync(pendencyId, JobCancellationToken.Null));
	}

	/// <summary>
	/// The pendency Id is passed as the base job's key with useLock set to true, while the cleanup
	/// jobs pass a null key and false.
	/// </summary>
	public Task RunAsync(int pendencyId, IJobCancellationToken jct) =>
		base.RunAsync($"{pendencyId}", jct, ct => runAsync(pendencyId, ct), useLock: true);

	private async Task runAsync(int pendencyId, CancellationToken ct)
	{
		var pendency = await entitiesRepository.GetRequiredSignaturePendencyAsync(pendencyId);
		var sig = await entitiesRepository.GetRequiredSignatureAsync(pendency.SignatureId);
		// This must come before CompleteSignatureAsync so the business call runs under the
		// subscription of the signature's document rather than whatever the scoped RequestContext
		// held.
		this.requestContext.OverrideRequestSubscription(sig.Document.SubscriptionSpecifier);
		await this.businessService.CompleteSignatureAsync(pendency);
	}
}
