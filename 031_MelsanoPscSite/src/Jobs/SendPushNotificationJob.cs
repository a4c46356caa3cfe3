/*
 * Background job that sends a push notification for one stored notification. Enqueue queues it
 * with only the notification id. When the job runs, it reloads the notification through the
 * repository and passes it to NotificationService.SendPushAsync with the job's token. Because only
 * the id is queued, the push is sent from the notification as stored at run time, not as it was
 * when it was queued.
 */
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;

using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;

namespace Melsano.Psc.Site.Jobs;
public class SendPushNotificationJob : BaseJob {
    private readonly ILogger<SendPushNotificationJob> logger;
    private readonly ExceptionBuilder exception;
    private readonly NotificationService notificationService;
    private readonly NotificationRepository notificationRepository;

    public SendPushNotificationJob(ILoggerFactory                     loggerFactory,
                                    IExecutionLocator                  executionLocator,
                                    ILogger<SendPushNotificationJob>   logger,
                                    ExceptionBuilder                   exception,
                                    NotificationService                notificationService,
                                    NotificationRepository             notificationRepository
    ) : base(
        loggerFactory,
        executionLocator) {
        this.logger = logger;
        this.exception = exception;
        this.notificationService = notificationService;
        this.notificationRepository = notificationRepository;
    }
    
    public static void Enqueue(
        IJobScheduler jobScheduler,
        Guid          notificationId
    ) {
        // The lambda captures only the Guid, so the queued job carries just the id, and the
        // placeholder token is replaced when the job executes.
        jobScheduler.Enqueue<SendPushNotificationJob>(
            j => j.RunAsync(notificationId, JobCancellationToken.Null)
        );
    }

    public async Task RunAsync(Guid notificationId, IJobCancellationToken jct) => 
        await base.RunAsync(null, jct, ct => runAsync(notificationId, ct), true);
    
    private async Task runAsync(Guid notificationId, CancellationToken ct){
        Notification notification = await notificationRepository.SelectByIdRequiredAsync(notificationId);

        // The token from BaseJob is passed to the send, so a cancelled job can stop the push while
        // it is in progress.
        await notificationService.SendPushAsync(notification, ct);
    }

}
