/*
 * Sends one stored notification as a background job. Enqueue schedules RunAsync with only the
 * notification id, and RunAsync runs sendAsync through the base job runner inside a
 * default-culture scope. sendAsync loads the notification and skips it if it is already completed.
 * Otherwise it sends it through the service method that matches its type, and some types first
 * create a pre-validation OTP. The shared AppDbContext is saved whether or not sending threw, and
 * any captured exception is then rethrown so the job still fails.
 */
using Hangfire;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Jobs
{
    /// <summary>
    /// Resolved through INotifyJob, because Enqueue schedules the job by that interface rather than
    /// by this class.
    /// </summary>
    public class NotifyJob : BaseJob, INotifyJob
    {
        private readonly NotificationRepository notificationRepository;
        private readonly NotificationService notificationService;
        private readonly IOptions<GeneralConfig> generalConfig;
        /// <summary>
        /// Context that sendAsync saves after each send attempt, so changes tracked on it during
        /// the send are persisted.
        /// </summary>
        private readonly AppDbContext dbContext;
        /// <summary>
        /// Read by named options, keyed by OTP purpose, each time a videoconference invite is sent.
        /// </summary>
        private readonly IOptionsMonitor<OtpConfig> otpConfig;
        private readonly IOrderOtpService orderOtpService;

        /// <summary>
        /// The job captures only the notification id. JobCancellationToken.Null is a placeholder
        /// that Hangfire replaces with the real job token when the job runs.
        /// </summary>
        public static void Enqueue(IJobScheduler jobScheduler, Guid notificationId)
        {
            jobScheduler.Enqueue<INotifyJob>(j => j.RunAsync(notificationId, JobCancellationToken.Null));
        }

        public NotifyJob(
            ILoggerFactory loggerFactory,
            IExecutionLocator executionLocator,
            NotificationRepository notificationRepository,
            NotificationService notificationService,
            IOptions<GeneralConfig> generalConfig,
            AppDbContext dbContext,
            IOptionsMonitor<OtpConfig> otpConfig,
            IOrderOtpService orderOtpService)
            : base(loggerFactory, executionLocator)
        {
            this.notificationRepository = notificationRepository;
            this.notificationService = notificationService;
            this.generalConfig = generalConfig;
            this.dbContext = dbContext;
            this.otpConfig = otpConfig;
            this.orderOtpService = orderOtpService;
        }

        public async Task RunAsync(Guid notificationId, IJobCancellationToken jct)
        {
            // The culture context is active for the whole base run and is disposed only after it
            // finishes.
            using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
            {
                await base.RunAsync($"{notificationId}", jct, ct => sendAsync(notificationId, ct), true);
            }
        }

        private async Task sendAsync(Guid notificationId, CancellationToken ct)
        {
            var notification = await notificationRepository.SelectByIdAsync(notificationId);

            // Completed notifications are never resent. The warning lists only the channels with a
            // sent date. For example, if EmailSentDate is set and SmsSentDate is null, only the
            // email sentence is added.
            if (notification.IsCompleted)
            {
                var sb = new StringBuilder($"Aborting the notification send with Id {notification.Id}. ");

                if (notification.EmailSentDate != null)
                    sb.Append($"Email has been sent in {notification.EmailSentDate}. ");

                if (notification.SmsSentDate != null)
                    sb.Append($"Sms has been sent in {notification.SmsSentDate}");

                Logger.LogWarning(sb.ToString());
            }
            else
            {
                // Holds a send failure so that saving still happens before the error is raised.
                Exception? eex = null;
                try
                {
                    switch (notification.Type)
                    {
                        case NotificationTypes.IssueCertificate:
                            await notificationService.SendIssueCertificateAsync(notification);
                            break;

                        case NotificationTypes.CertificateIssued:
                            await notificationService.SendCertificateIssuedAsync(notification);
                            break;

                        case NotificationTypes.CertificateRevoked:
                            await notificationService.SendCertificateRevokedAsync(notification);
                            break;

                        case NotificationTypes.OrderApprovedAlert:
                            await notificationService.SendOrderApprovedAlertAsync(notification);
                            break;

                        case NotificationTypes.VideoconferenceInvite:
                            await sendVideoconferenceInviteAsync(notification);
                            break;

                        case NotificationTypes.CertificationRenewalAlert:
                            await notificationService.SendCertificationRenewalAlertAsync(notification);
                            break;

                        case NotificationTypes.AgentCertificateIssuanceAlert:
                            await notificationService.SendAgentCertificateIssuanceAlertAsync(notification);
                            break;

                        case NotificationTypes.EarlyIssueKey2Alert:
                            await notificationService.SendEarlyIssueKey2AlertAsync(notification);
                            break;

                        case NotificationTypes.OrderPendencyAlert:
                            await notificationService.SendOrderPendencyAlertAsync(notification);
                            break;

                        case NotificationTypes.VideoIdentificationLink:
                            await notificationService.SendVideoIdentificationLinkAsync(notification);
                            break;

                        // The inner await creates the OTP before the send starts. If creating it
                        // throws, no email is sent, and the error still goes through the catch
                        // below and the save.
                        case NotificationTypes.HolderEmailValidation:
                            await notificationService.SendHolderEmailValidationAsync(
                                notification, await createPreValidationOtpAsync(notification));
                            break;

                        case NotificationTypes.PreValidationCompletedAlert:
                            await notificationService.SendPreValidationCompletedAlertAsync(notification);
                            break;

                        case NotificationTypes.PreValidationRedoRequested:
                            await notificationService.SendPreValidationRedoRequestedAsync(
                                notification, await createPreValidationOtpAsync(notification));
                            break;

                        case NotificationTypes.PreValidationAttemptsReleased:
                            await notificationService.SendPreValidationAttemptsReleasedAsync(
                                notification, await createPreValidationOtpAsync(notification));
                            break;

                        case NotificationTypes.OnlineIssuance:
                            await notificationService.SendOnlineIssuanceAsync(notification);
                            break;

                        // An unhandled type also goes to the catch, so the context is still saved
                        // before the job fails with this error.
                        default:
                            throw new ArgumentException($"Notification type not supported: {notification.Type}");
                    }
                }
                catch (Exception ex)
                {
                    eex = ex;
                }

                // Runs on both success and failure, so work done by the send calls before an error
                // is kept. If this save throws, that exception replaces the captured one.
                await dbContext.SaveChangesAsync();

                if (eex != null)
                    ExceptionDispatchInfo.Capture(eex).Throw();
            }
        }

        /// <summary>
        /// Creates an email OTP with the PreValidation purpose for the notification's order. Each
        /// of the three pre-validation types that call this gets its own new OTP.
        /// </summary>
        private Task<IssuedOtp> createPreValidationOtpAsync(Notification notification) =>
            orderOtpService.CreateForEmailAsync(notification.Order, OtpPurposes.PreValidation);

        /// <summary>
        /// The VideoConference OTP config decides the channel. If it exists and lists Email, an OTP
        /// with the HolderIdentification purpose is emailed for the order and the plain invite is
        /// not sent. If the config is null or has no Email method, the standard invite is sent
        /// instead.
        /// </summary>
        private Task sendVideoconferenceInviteAsync(Notification notification)
        {
            var config = otpConfig.Get(OtpPurposes.VideoConference);

            if (config != null && config.DeliveryMethodsList.Contains(OtpDeliveryMethods.Email))
                return orderOtpService.SendAsync(notification.Order, OtpPurposes.HolderIdentification, OtpDeliveryMethods.Email);

            return notificationService.SendVideoConferenceInviteAsync(notification);
        }
    }
}
