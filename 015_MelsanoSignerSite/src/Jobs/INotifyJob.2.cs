/*
 * Declares the Hangfire job contract for sending notifications, terms-of-use notices, welcome
 * emails and authentication codes; every method runs on the "low" queue unless its own Queue
 * attribute says otherwise. Overloads that add PerformContext or isResend sit beside obsolete
 * shorter forms, and Hangfire supplies the PerformContext and cancellation token itself when the
 * job runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Hangfire.Server;

namespace Melsano.Signer.Site.Jobs
{
    [Hangfire.Queue("low")]
    public interface INotifyJob
    {
        /// <summary>
        /// Hangfire records the exact method signature in each stored job, so a job enqueued
        /// against this overload can only be performed while the overload still exists.
        /// </summary>
        [Obsolete("Use version with PerformContext")]
        Task RunAsync(Guid notificationId, Hangfire.IJobCancellationToken ct);
        Task RunAsync(Guid notificationId, Hangfire.IJobCancellationToken ct, PerformContext context);

        [Obsolete("Use version with PerformContext")]
        Task RunForPendingFlowActionAsync(Guid notificationId, Guid flowActionId, Guid? ruleUserId, Hangfire.IJobCancellationToken ct);
        Task RunForPendingFlowActionAsync(Guid notificationId, Guid flowActionId, Guid? ruleUserId, Hangfire.IJobCancellationToken ct, PerformContext context);

        Task RunCreateTermsOfUseNotificationJobsAsync(int termsVersionId, Hangfire.IJobCancellationToken ct);

        [Obsolete("Use version with PerformContext")]
        Task RunSendTermsOfUseNotificationJobsAsync(Guid id, int termsVersionId, Hangfire.IJobCancellationToken ct);

        [Obsolete("Use RunProcessTermsOfUseNotificationBatchAsync")]
        Task RunSendTermsOfUseNotificationJobsAsync(Guid id, int termsVersionId, Hangfire.IJobCancellationToken ct, PerformContext context);

        Task RunProcessTermsOfUseNotificationBatchAsync(int termsVersionId, int fileIndexNumber, Hangfire.IJobCancellationToken ct);

        Task RunSendWelcomeEmailAsync(Guid userId, string subscriptionName, Guid? subscriptionId, Hangfire.IJobCancellationToken ct);

        [Obsolete("Use version with PerformContext")]
        [Hangfire.Queue("critical")]
        Task RunSendAuthenticationCodeAsync(Guid notificationId, Hangfire.IJobCancellationToken jct);
        
        [Obsolete("Use version with isResend parameter and PerformContext")]
        [Hangfire.Queue("critical")]
        Task RunSendAuthenticationCodeAsync(Guid notificationId, Hangfire.IJobCancellationToken jct, PerformContext context);

        /// <summary>
        /// The method-level Queue attribute overrides the interface's "low" queue and routes
        /// authentication codes to "critical".
        /// </summary>
        [Hangfire.Queue("critical")]
        Task RunSendAuthenticationCodeAsync(Guid notificationId, Hangfire.IJobCancellationToken jct, PerformContext context, bool isResend);
    }
}
