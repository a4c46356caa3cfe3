/*
 * Hangfire background job that processes a video identification session outside the web request.
 * Enqueue schedules RunAsync with only the session id. RunAsync passes the work to the BaseJob
 * wrapper, keyed by that id. runAsync then loads the session, switches the request context to the
 * session's subscription and runs the video identification service.
 */
using Hangfire;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Jobs
{
	public class ProcessVideoIdentificationJob : BaseJob
	{
		private BioService bioService;
		private RequestContext requestContext;
		private BioVideoIdentificationService videoIdentificationService;

		public ProcessVideoIdentificationJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			BioService bioService,
			RequestContext requestContext,
			BioVideoIdentificationService service
			) : base(loggerFactory, executionLocator)
		{
			this.bioService = bioService;
			this.requestContext = requestContext;
			videoIdentificationService = service;
		}

		public static void Enqueue(Guid sessionId)
		{
			// JobCancellationToken.Null is only a placeholder argument; Hangfire supplies the real
			// token when it runs the job.
			BackgroundJob.Enqueue<ProcessVideoIdentificationJob>(j => j.RunAsync(sessionId, JobCancellationToken.Null));
		}

		public Task RunAsync(Guid sessionId, IJobCancellationToken jct)
		{
			return base.RunAsync(
				$"{sessionId}",
				jct,
				ct => runAsync(sessionId, ct));
		}

		private async Task runAsync(Guid sessionId, CancellationToken ct)
		{
			VideoIdentificationSession session = await bioService.GetRequiredBioSessionAsync<VideoIdentificationSession>(sessionId);
			// A background job has no incoming request to supply a subscription, so this is set
			// before processing to tie work done through the scoped RequestContext to the
			// session's subscription.
			requestContext.OverrideRequestSubscription(session.SubscriptionId);
			await videoIdentificationService.ProcessVideoIdentificationAsync(session, ct);
		}
	}
}
