/*
 * Notification jobs that run on the interface-level Notifications queue, except the
 * authentication-code sends, where the method-level Critical queue takes precedence. Hangfire
 * binds a stored job by method name and parameter types, so removing an Obsolete overload would
 * leave already stored jobs with that signature unable to run. Overloads that take PerformContext
 * are enqueued with null for it, and Hangfire supplies the real context at run time.
 */
using Hangfire;
using Hangfire.Server;

namespace Melsano.Signer.Site.Jobs;

[Queue(HangfireQueues.Notifications)]
public interface INotifyJob
{
    [Obsolete("Use version with PerformContext")]
    Task RunAsync(Guid notificationId, IJobCancellationToken ct);
    Task RunAsync(Guid notificationId, IJobCancellationToken ct, PerformContext context);
    [Obsolete("Use version with PerformContext")]
    Task RunForPendingFlowActionAsync(Guid notificationId, Guid flowActionId, Guid? ruleUserId, IJobCancellationToken ct);
    
    Task RunForPendingFlowActionAsync(
        Guid notificationId, 
        Guid flowActionId, 
        Guid? ruleUserId, 
        IJobCancellationToken ct,
        PerformContext context);

    Task RunCreateTermsOfUseNotificationJobsAsync(int termsVersionId, IJobCancellationToken ct);
    
    [Obsolete("Use version with PerformContext")]
    Task RunSendTermsOfUseNotificationJobsAsync(Guid id, int termsVersionId, IJobCancellationToken ct);
    
    [Obsolete("Use RunProcessTermsOfUseNotificationBatchAsync")]
    Task RunSendTermsOfUseNotificationJobsAsync(Guid id, int termsVersionId, IJobCancellationToken ct, PerformContext context);
    /// <summary>
    /// Replaces both RunSendTermsOfUseNotificationJobsAsync overloads, and addresses work by terms
    /// version and file index number instead of by an id.
    /// </summary>
    Task RunProcessTermsOfUseNotificationBatchAsync(int termsVersionId, int fileIndexNumber, IJobCancellationToken ct);
    
    Task RunSendWelcomeEmailAsync(Guid userId, string subscriptionName, Guid? subscriptionId, IJobCancellationToken ct);

    [Obsolete("Use version with PerformContext")]
    [Queue(HangfireQueues.Critical)]
    Task RunSendAuthenticationCodeAsync(Guid notificationId, IJobCancellationToken jct);
    [Obsolete("Use version with isResend parameter and PerformContext")]
    [Queue(HangfireQueues.Critical)]
    Task RunSendAuthenticationCodeAsync(Guid notificationId, IJobCancellationToken jct, PerformContext context);
    [Queue(HangfireQueues.Critical)]
    Task RunSendAuthenticationCodeAsync(Guid notificationId, IJobCancellationToken jct, PerformContext context, bool isResend);
}
