/*
 * Builds, localizes and records notifications for document workflow events, invoices, receipts,
 * access requests and reports. Most methods walk a document's flow actions (Signer, Approver,
 * SignRule, ApproverRule) and its observers into recipient DTOs. For each recipient they switch to
 * that recipient's notification culture, get Notification entities from NotificationRepository,
 * add them to the AppDbContext and link them to documents through NotificationDocument rows. Some
 * methods stop there and leave saving and queuing to the caller; others save and only then hand
 * each notification to IJobScheduler. Two instance collections carry operator-notification state
 * between calls.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Hangfire;
using System;
using System.IO;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Notifications;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Contracts;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Error;
using System.Linq;
using Melsano.Signer.Site.Jobs;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Document = Melsano.Signer.Site.Entities.Document;

namespace Melsano.Signer.Site.Business
{
    using Signer = Melsano.Signer.Site.Entities.Signer;

    /// <summary>
    /// Many notify methods here only add entities to the shared AppDbContext. Whether they are
    /// saved and enqueued differs from method to method, so check each method before assuming its
    /// notifications go out. The two collections declared after the constants make an instance
    /// stateful, so operator deduplication holds only while one instance is in use.
    /// </summary>
    public class NotificationService
    {
        private readonly BusinessService business;
        private readonly AppDbContext dbContext;
        private readonly ExceptionBuilder exception;
        private readonly DocumentRepository documentRepository;
        private readonly NotificationRepository notificationRepository;
        private readonly MailFormatter mailFormatter;
        private readonly BillingService billingService;
        private readonly BlobStorage blobStorage;
        private readonly CustomLocalizerService customLocalizerService;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IObserverTicketProvider observerTicketProvider;
        private readonly IAuthorizationService authService;
        private readonly ILogger<NotificationService> logger;
        private readonly SignerMailFormatter signerMailFormatter;
        private readonly SocialNameFormatter socialNameFormatter;
        private readonly ReminderService reminderService;
        private readonly InvoiceRepository invoiceRepository;
        private readonly IJobScheduler jobScheduler;
        private readonly ITimeService timeService;
        private readonly IOptions<WhatsappConfig> whatsappConfig;
        private readonly NotificationDocumentRepository notificationDocumentRepository;
        private readonly IFlowActionTicketProvider flowActionTicketProvider;
        private readonly ModelConverter modelConverter;
        private readonly IStringLocalizer<ErrorModelResource> errorLocalizer;

        /// <summary>
        /// Resource keys for the observer subject after a completed action. Signatures and
        /// sign-rule completions use the first, approvals and approver-rule completions use the
        /// second, and each is formatted with the document name.
        /// </summary>
        public const string DocumentSignedSubjectResource = "DocumentSigned";
        public const string DocumentApprovedSubjectResource = "DocumentApproved";
        /// <summary>
        /// Holds pairs of document id and lowercased operator email that already received a
        /// centralized operator notice from this instance, and notifyCentralizedOperatorsAsync
        /// skips any pair found here. Both the per-document and the group operator methods add to
        /// it, so a group notice suppresses a later per-document notice for the same operator.
        /// Nothing in this class removes entries.
        /// </summary>
        private readonly HashSet<(Guid DocumentId, string OperatorEmail)> notifiedCentralizedOperators = new();
        /// <summary>
        /// Steps released during a batch, added by DeferOperatorsOfReleasedStepToBatchNotification.
        /// notifyOperatorsOfStepsReleasedInBatchAsync drains only the entries whose document is in
        /// the batch being processed; entries for other documents stay until a batch containing
        /// those documents runs.
        /// </summary>
        private readonly List<(Document Doc, int Step)> stepsReleasedInBatch = new();

        public NotificationService(BusinessService business,
            AppDbContext dbContext,
            ExceptionBuilder exception,
            DocumentRepository documentRepository,
            NotificationRepository notificationRepository,
            MailFormatter mailFormatter,
            BillingService billingService,
            BlobStorage blobStorage,
            CustomLocalizerService customLocalizerService,
            IOptions<GeneralConfig> generalConfig,
            IOptions<AppGeneralConfig> appGeneralConfig,
            IObserverTicketProvider observerTicketProvider,
            IAuthorizationService authService,
            ILogger<NotificationService> logger,
            SignerMailFormatter signerMailFormatter,
            SocialNameFormatter socialNameFormatter,
            ReminderService reminderService,
            InvoiceRepository invoiceRepository, IJobScheduler jobScheduler, ITimeService timeService, IOptions<WhatsappConfig> whatsappConfig, NotificationDocumentRepository notificationDocumentRepository, ModelConverter modelConverter, IStringLocalizer<ErrorModelResource> errorLocalizer, IFlowActionTicketProvider flowActionTicketProvider)
        {
            this.business = business;
            this.dbContext = dbContext;
            this.exception = exception;
            this.documentRepository = documentRepository;
            this.notificationRepository = notificationRepository;
            this.mailFormatter = mailFormatter;
            this.billingService = billingService;
            this.blobStorage = blobStorage;
            this.customLocalizerService = customLocalizerService;
            this.generalConfig = generalConfig;
            this.appGeneralConfig = appGeneralConfig;
            this.observerTicketProvider = observerTicketProvider;
            this.authService = authService;
            this.logger = logger;
            this.signerMailFormatter = signerMailFormatter;
            this.socialNameFormatter = socialNameFormatter;
            this.reminderService = reminderService;
            this.invoiceRepository = invoiceRepository;
            this.jobScheduler = jobScheduler;
            this.timeService = timeService;
            this.whatsappConfig = whatsappConfig;
            this.notificationDocumentRepository = notificationDocumentRepository;
            this.modelConverter = modelConverter;
            this.errorLocalizer = errorLocalizer;
            this.flowActionTicketProvider = flowActionTicketProvider;
        }

        /// <summary>
        /// Handles an on-demand reminder for one flow action. The action must exist on the
        /// document, must still be Pending, and the document must not be paused; each failed check
        /// throws an API error before anything is created. A WhatsApp request is validated first
        /// and then forces the WhatsApp channel, an optional override phone and, for sign rules, a
        /// single rule user. Notifications are charged and saved, then enqueued, so no job is
        /// queued if the save throws.
        /// </summary>
        public async Task CreateFlowActionReminderAsync(TransactionService transactionService, Api.Notifications.CreateFlowActionReminderRequest request)
        {
            // The request must carry a DocumentId; reading Value on a null Nullable throws
            // InvalidOperationException.
            var doc = await documentRepository.SelectByIdAsync(request.DocumentId!.Value);
            var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == request.FlowActionId);
            if (flowAction == null) throw exception.Api(ErrorCodes.ActionNotFound);
            if (flowAction.Status != ActionStatus.Pending) throw exception.Api(ErrorCodes.FlowActionNotPending);
            if (doc.IsPaused) throw exception.Api(ErrorCodes.DocumentIsPaused);

            var forceWhatsapp = false;
            string? forcePhone = null;
            Guid? signRuleUserId = null;

            if (request is CreateFlowActionWhatsappReminderRequest whatsappRequest)
            {
                forcePhone = await validateWhatsappReminderAndGetForcePhoneAsync(flowAction, whatsappRequest);
                
                // The builder reads this id only in its sign-rule branch, where it skips every
                // other pending rule user; for a plain signer it has no effect.
                signRuleUserId = whatsappRequest.SignRuleUserId;
                forceWhatsapp = true;
            }

            var notifications = await createFlowActionReminderAsync(transactionService, doc, flowAction, forceWhatsapp: forceWhatsapp, forcePhone: forcePhone, signRuleUserId: signRuleUserId);
            await dbContext.SaveChangesAsync();
            // Item1 is the notification. Here it is enqueued at once, unlike the stored-reminder
            // path, which schedules jobs for a computed date.
            foreach (var notification in notifications)
                jobScheduler.Enqueue(notification.Item1);
        }

        /// <summary>
        /// Validates a WhatsApp reminder and returns the phone to force, or null when the recipient
        /// already has a phone on record. Approvers and approver rules are refused, a sign rule
        /// must contain the requested rule user, and any other action type throws
        /// NotSupportedException. A recipient with no phone on record must be given a number that
        /// PhoneNumberParser accepts. A per-recipient wait time is then enforced using the newest
        /// WhatsApp notification for this document and user.
        /// </summary>
        private async Task<string?> validateWhatsappReminderAndGetForcePhoneAsync(FlowAction flowAction, CreateFlowActionWhatsappReminderRequest request)
        {
            // This check runs before the action type is examined, so a disabled feature reports
            // ReminderWhatsappNotEnabled even for approvers.
            if (!whatsappConfig.Value.EnableSendingRemindersViaLinkSharingOption) throw exception.Api(ErrorCodes.ReminderWhatsappNotEnabled);

            User? target = null;
            string? cadastroPhone = null;

            switch (flowAction)
            {
                case Signer signer:
                    target = signer.User;
                    cadastroPhone = signer.Phone;
                    break;

                case Approver:
                    throw exception.Api(ErrorCodes.ReminderWhatsappApprover);

                case SignRule signRule:
                    var signRuleUser = signRule.SignRuleUsers.FirstOrDefault(sru => sru.Id == request.SignRuleUserId);
                    if (signRuleUser == null) throw exception.Api(ErrorCodes.ActionNotFound);
                    target = signRuleUser.User;
                    cadastroPhone = signRuleUser.Phone;
                    break;

                case ApproverRule:
                    throw exception.Api(ErrorCodes.ReminderWhatsappApprover);

                default:
                    throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
            }

            // Determine if cadastro phone is usable (not empty)
            string? forcePhone = null;
            // The user's profile phone and the action's own phone both count. Example: a signer
            // whose User.Phone is empty but whose Signer.Phone is set has a phone on record, so
            // request.PhoneNumber is ignored and null is returned.
            var hasCadastroPhone = !string.IsNullOrEmpty(target.Phone) || !string.IsNullOrEmpty(cadastroPhone);

            if (!hasCadastroPhone)
            {
                // Signer has no phone in cadastro — require valid custom phone
                if (string.IsNullOrEmpty(request.PhoneNumber))
                {
                    business.AddModelError(nameof(request.PhoneNumber), "Phone number is required");
                }
                else if (!PhoneNumberParser.IsValid(request.PhoneNumber))
                {
                    business.AddModelError(nameof(request.PhoneNumber), $"{request.PhoneNumber} is invalid");
                }
                else
                {
                    forcePhone = request.PhoneNumber;
                }
            }

            // Model errors recorded above are checked here, before the rate-limit query runs.
            business.EnsureValidModel();

            // Rate limiting — always apply
            var lastNotification = await dbContext.Notifications
                .Where(n => n.DocumentId == flowAction.DocumentId && n.UserId == target.Id && n.RecipientType == RecipientType.Whatsapp)
                .OrderByDescending(n => n.CreationDateUtc)
                .Select(n => new { n.CreationDateUtc })
                .FirstOrDefaultAsync();
            if (lastNotification != null)
            {
                // The wait must be strictly over. With a last WhatsApp reminder at 10:00:00 and a
                // minimum of 300 seconds, a request at 10:05:00 still throws because the sum
                // equals now, and 10:05:01 passes. The query filters only on document, user and
                // WhatsApp type, so every flow action of that user on this document shares one
                // limit.
                if (lastNotification.CreationDateUtc.AddSeconds(whatsappConfig.Value.MinimumWaitTimeBetweenRemindersInSeconds) >= timeService.GetUtcNow())
                    throw exception.Api(ErrorCodes.ReminderWhatsappWaitTimeIsNotOver);
            }

            return forcePhone;
        }

        /// <summary>
        /// Runs a stored Reminder. The reminder is removed when its action is no longer Pending or
        /// its document is deleted, and it is postponed by one day when the document is paused.
        /// Otherwise notifications are built and charged, the reminder is advanced, changes are
        /// saved, and one job per notification is scheduled for the computed date.
        /// </summary>
        public async Task CreateFlowActionReminderAsync(TransactionService transactionService, Reminder reminder, CancellationToken ct = default)
        {
            var flowAction = reminder.FlowAction;
            // Deleted documents are loaded as well, so the IsDeleted check below can reach the
            // removal branch.
            var doc = await documentRepository.SelectByIdAsync(flowAction.DocumentId, includeDeleted: true);
            if (flowAction.Status != ActionStatus.Pending || doc.IsDeleted)
            {
                logger.LogInformation($"Reminder {reminder.Id} has flow action {flowAction.Id} that is " +
                                      $"not pending (flowaction status {flowAction.Status}) or document is deleted ({doc.IsDeleted})");
                dbContext.Reminders.Remove(reminder);
                await dbContext.SaveChangesAsync(ct);
                return;
            }
            else if (doc.IsPaused)
            {
                logger.LogInformation("Reminder {ReminderId} for flow action {FlowActionId} skipped because document {DocId} is paused",
                    reminder.Id, flowAction.Id, doc.Id);
                // The reminder is kept and retried one day from the current date; no notification
                // or charge is created while the document is paused.
                reminder.NextNotificationDate = timeService.GetDateNow().AddDays(1);
                await dbContext.SaveChangesAsync(ct);
                return;
            }

            var now = timeService.GetDateNow();
            var scheduleDate = reminder.NextNotificationDate;
            // A date already in the past keeps its time of day but moves to today, or to tomorrow
            // when that time has already passed today. Example: 09:30 stored on an earlier day
            // with now at 14:00 gives today 09:30, which is before now, so tomorrow 09:30; with
            // now at 08:00 it gives today 09:30. The current offset replaces the stored one.
            if (scheduleDate < now)
            {
                scheduleDate = new DateTimeOffset(now.Year, now.Month, now.Day,
                    scheduleDate.Hour, scheduleDate.Minute, scheduleDate.Second, now.Offset);
                if (scheduleDate < now) scheduleDate = scheduleDate.AddDays(1);
            }

            var notifications = await createFlowActionReminderAsync(transactionService, doc, reminder.FlowAction, scheduleDate);
            // The reminder is updated with the date the notifications were actually scheduled for,
            // not with the stored NextNotificationDate.
            await reminderService.UpdateReminderAsync(reminder, doc.SubscriptionId, scheduleDate);
            await dbContext.SaveChangesAsync(ct);
            // Each job receives the notification id, the flow action id and Item2, which the
            // builder in this class always sets to null. Jobs run at scheduleDate, which can be
            // later than now.
            foreach (var notification in notifications)
                jobScheduler.Schedule<INotifyJob>(j => j.RunForPendingFlowActionAsync(notification.Item1.Id, flowAction.Id, notification.Item2, JobCancellationToken.Null, null), scheduleDate);
        }

        /// <summary>
        /// True for exactly the four charge-related refusals listed; every other error code gives
        /// false.
        /// </summary>
        public static bool IsReminderChargeRefusal(ErrorCodes code) =>
            code is ErrorCodes.NotEnoughQuota or ErrorCodes.NotEnoughPrepaidDocuments or ErrorCodes.NotEnoughWhatsappCredits or ErrorCodes.NotEnoughCpfSignServiceUnits;

        /// <summary>
        /// Records a reminder that could not be charged. It builds the same notifications a normal
        /// reminder would, stores them already marked ErrorTryingToSend with the localized refusal
        /// text and the current date, creates no transaction and queues nothing. The reminder is
        /// then removed, and everything is persisted by one SaveChangesAsync call.
        /// </summary>
        public async Task CreateRefusedFlowActionReminderAsync(Reminder reminder, ErrorCodes refusal, CancellationToken ct = default)
        {
            var doc = await documentRepository.SelectByIdAsync(reminder.FlowAction.DocumentId, includeDeleted: true);
            var refusalMessage = getReminderRefusalMessage(refusal);
            var now = timeService.GetDateNow();

            var notifications = (await buildFlowActionReminderNotificationsAsync(doc, reminder.FlowAction))
                .ConvertAll(n => n.Item1);
            foreach (var notification in notifications)
            {
                notification.Status = NotificationStatus.ErrorTryingToSend;
                notification.LastSendError = refusalMessage;
                notification.StatusUpdateDate = now;
            }
            await dbContext.Notifications.AddRangeAsync(notifications, ct);
            await createNotificationDocumentsAsync(notifications, doc);
            dbContext.Reminders.Remove(reminder);
            await dbContext.SaveChangesAsync(ct);
        }

        private string getReminderRefusalMessage(ErrorCodes refusal)
        {
            // Both quota refusals share the ReminderNoQuota resource, and any other code is looked
            // up by its own name. Example: NotEnoughCpfSignServiceUnits reads ReminderNoQuota,
            // while NotEnoughWhatsappCredits reads NotEnoughWhatsappCredits.
            var resourceName = (refusal is ErrorCodes.NotEnoughQuota or ErrorCodes.NotEnoughCpfSignServiceUnits) ? nameof(ErrorCodes.ReminderNoQuota) : refusal.ToString();
            return errorLocalizer[resourceName].ToString();
        }

        /// <summary>
        /// Used by both reminder paths. It builds the notifications, adds them to the context,
        /// links each one to the document and creates SMS and WhatsApp charges for the current
        /// agent. It does not save; each caller saves once afterwards, so charges and notifications
        /// are persisted together.
        /// </summary>
        private async Task<List<(Notification, Guid?)>> createFlowActionReminderAsync(TransactionService transactionService, Document doc, FlowAction flowAction, DateTimeOffset? date = null, bool forceWhatsapp = false, string? forcePhone = null, Guid? signRuleUserId = null)
        {
            var notifications = await buildFlowActionReminderNotificationsAsync(doc, flowAction, date, forceWhatsapp, forcePhone, signRuleUserId);
            var notificationList = notifications.ConvertAll(n => n.Item1);
            await dbContext.Notifications.AddRangeAsync(notificationList);
            await createNotificationDocumentsAsync(notificationList, doc);
            await CreateNotificationTransactionsAsync(transactionService, doc.Subscription, notificationList, business.CurrentAgent);
            return notifications;
        }

        /// <summary>
        /// Builds reminder notifications for one flow action without adding anything to the
        /// context. A signer or approver gives one recipient, while sign rules and approver rules
        /// give one recipient per rule user who has neither acted nor refused. Each recipient is
        /// built inside its own language context, and every tuple's second item is null.
        /// </summary>
        private async Task<List<(Notification, Guid?)>> buildFlowActionReminderNotificationsAsync(Document doc, FlowAction flowAction, DateTimeOffset? date = null, bool forceWhatsapp = false, string? forcePhone = null, Guid? signRuleUserId = null)
        {
            var notifications = new List<(Notification, Guid?)>();
            NotificationUserDto? notificationUser;
            IEnumerable<SignRuleUser>? signRuleUsers;
            IEnumerable<ApproverRuleUser>? approverRuleUsers;
            switch (flowAction)
            {
                case Signer signer:
                    using (getNotificationLanguage(signer))
                    {
                        notificationUser = new NotificationUserDto(signer);
                        // forceWhatsapp overrides the channel that would otherwise come from the
                        // signer's required authentication types.
                        var recipientType = forceWhatsapp ? ParticipantRecipientType.Whatsapp : GetRecipientType(signer);
                        var partialNotifications =
                            (await notificationRepository.CreatePendingSignatureNotificationsAsync(
                                doc, flowAction.Id, notificationUser, recipientType, null, date, forcePhone));

                        partialNotifications.ForEach(n => notifications.Add((n, null)));
                    }
                    break;

                case Approver approver:
                    using (getNotificationLanguage(approver))
                    {
                        notificationUser = new NotificationUserDto(approver);
                        var partialNotifications =
                            (await notificationRepository.CreatePendingApprovalNotificationsAsync(doc, notificationUser, approver.Id, date));

                        partialNotifications.ForEach(n => notifications.Add((n, null)));
                    }
                    break;

                case SignRule signRule:
                    // The channel is computed once for the rule and shared by all of its users.
                    var ruleRecipientType = forceWhatsapp ? ParticipantRecipientType.Whatsapp : GetRecipientType(signRule);
                    // Rule users who already signed or refused are skipped, so a rule with three
                    // users of whom one has signed yields reminders for two.
                    signRuleUsers = signRule.SignRuleUsers
                        .Where(sru => sru.SignatureDate == null
                            && sru.RefusalDate == null);

                    foreach (var signRuleUser in signRuleUsers)
                    {
                        using (getNotificationLanguage(signRule, signRuleUser.Id))
                        {
                            // When a target rule user is given, every other pending rule user is
                            // skipped, so a targeted reminder reaches only one person.
                            if (signRuleUserId.HasValue && signRuleUser.Id != signRuleUserId.Value)
                                continue;

                            notificationUser = new NotificationUserDto(signRuleUser);
                            var partialNotifications =
                                await notificationRepository.CreatePendingSignatureNotificationsAsync(doc,
                                    flowAction.Id, notificationUser, ruleRecipientType, signRuleUser.Id, date, forcePhone);

                            partialNotifications.ForEach(n => notifications.Add((n, null)));
                        }
                    }
                    break;
                case ApproverRule approverRule:
                    // Approver rule users who approved or refused are skipped. Approver recipients
                    // never receive forceWhatsapp or forcePhone.
                    approverRuleUsers = approverRule.ApproverRuleUsers
                        .Where(aru => !aru.IsApproved
                            && !aru.IsRefused);

                    foreach (var approverRuleUser in approverRuleUsers)
                    {
                        using (getNotificationLanguage(approverRule, approverRuleUser.Id))
                        {
                            notificationUser = new NotificationUserDto(approverRuleUser);
                            var partialNotifications =
                                await notificationRepository.CreatePendingApprovalNotificationsAsync(doc, notificationUser,
                                    approverRule.Id, date, approverRuleUser.Id);

                            partialNotifications.ForEach(n => notifications.Add((n, null)));
                        }
                    }
                    break;
                default:
                    throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
            }

            return notifications;
        }

        /// <summary>
        /// Sends on-demand reminders for several documents and groups everything per recipient, so
        /// someone pending on many documents gets combined notices. Each document requires the
        /// create-notification permission. A paused document is reported as a failure, and so is a
        /// document with no pending action, with a localized message; every other document is
        /// reported as a success. Notifications are created, saved and enqueued once for the whole
        /// batch.
        /// </summary>
        public async Task<List<BatchItemResultModel>> CreateFlowActionBatchRemindersAsync(List<Document> docs, ClaimsPrincipal user)
        {
            // Keys are compared with NotificationUserDto.EmailRecipientComparer, so DTOs built
            // from different flow actions for the same recipient share one collection.
            var notificationsDict = new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>(NotificationUserDto.EmailRecipientComparer);
            List<BatchItemResultModel> results = new();

            foreach (var doc in docs)
            {
                // The permission is checked before the paused test, so it applies to every
                // document in the list, paused ones included.
                await authService.RequirePermissionAsync(user, doc, Permissions.DocumentCreateNotification);

                if (doc.IsPaused)
                {
                    results.Add(new()
                    {
                        Id = doc.Id,
                        Success = false,
                        ErrorMessage = customLocalizerService.GetOrDefault(CustomLocalizers.Validation, nameof(ErrorCodes.DocumentIsPaused))
                    });
                    continue;
                }

                // Only Pending actions are collected. For rule actions every rule user is added
                // below, with no filter on signature or refusal.
                List<FlowAction> pendingFlowActions = doc.FlowActions.FindAll(fa => fa.Status == ActionStatus.Pending);
                foreach (var flowAction in pendingFlowActions)
                {
                    NotificationUserDto notificationUser;
                    ParticipantNotificationDto flowActionDto;

                    switch (flowAction)
                    {
                        case Signer signer:
                            notificationUser = new NotificationUserDto(signer);
                            flowActionDto = new()
                            {
                                Doc = doc,
                                Type = ParticipantNotificationType.FlowActionSigner,
                                FlowActionId = flowAction.Id
                            };
                            addBatchFlowActionNotificationUserDict(notificationsDict, notificationUser, flowActionDto);
                            break;
                        case Approver approver:
                            notificationUser = new NotificationUserDto(approver);
                            flowActionDto = new()
                            {
                                Doc = doc,
                                Type = ParticipantNotificationType.FlowActionApprover,
                                FlowActionId = flowAction.Id
                            };
                            addBatchFlowActionNotificationUserDict(notificationsDict, notificationUser, flowActionDto);
                            break;
                        case SignRule signRule:
                            foreach (var signRuleUser in signRule.SignRuleUsers)
                            {
                                notificationUser = new NotificationUserDto(signRuleUser);
                                flowActionDto = new()
                                {
                                    Doc = doc,
                                    Type = ParticipantNotificationType.FlowActionSigner,
                                    FlowActionId = flowAction.Id,
                                    RuleUserId = signRuleUser.Id
                                };
                                addBatchFlowActionNotificationUserDict(notificationsDict, notificationUser, flowActionDto);
                            }
                            break;
                        case ApproverRule approverRule:
                            foreach (var approverRuleUser in approverRule.ApproverRuleUsers)
                            {
                                notificationUser = new NotificationUserDto(approverRuleUser);
                                flowActionDto = new()
                                {
                                    Doc = doc,
                                    Type = ParticipantNotificationType.FlowActionApprover,
                                    FlowActionId = flowAction.Id,
                                    RuleUserId = approverRuleUser.Id
                                };
                                addBatchFlowActionNotificationUserDict(notificationsDict, notificationUser, flowActionDto);
                            }
                            break;
                        default:
                            throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
                    }
                }

                // Success means at least one pending action was found, not that a notification was
                // created for it.
                results.Add(pendingFlowActions.Count > 0
                    ? new() { Id = doc.Id, Success = true }
                    : new() { Id = doc.Id, Success = false, ErrorMessage = customLocalizerService.GetOrDefault(CustomLocalizers.Validation, nameof(ErrorCodes.DocumentHasNoPendingFlowAction)) });
            }

            // Creation runs only after all documents have been walked, so grouping per recipient
            // spans the whole batch. With its default flags, CreateNotificationsAsync builds
            // pending-action notices and then centralized operator notices.
            var notifications = await CreateNotificationsAsync(notificationsDict);
            await dbContext.SaveChangesAsync();
            foreach (var notification in notifications)
                jobScheduler.Enqueue(notification);
            return results;
        }

        /// <summary>
        /// Creates added-observer notifications. For one document, each observer gets its own
        /// notices, which are attached to the document and to the context. For several documents,
        /// observers are grouped by user id plus normalized email, and each group gets one combined
        /// notice. Zero documents returns an empty list, and nothing is saved here.
        /// </summary>
        public async Task<List<Notification>> NotifyAddedObserversAsync(List<Document> docs)
        {
            var notifications = new List<Notification>();
            if (docs.Count == 1)
            {
                var doc = docs.First();
                foreach (var observer in doc.Observers)
                {
                    using (getNotificationLanguage(observer))
                    {
                        var partialNotifications = await notificationRepository.CreateAddedObserverNotificationsAsync(observer);
                        doc.Notifications.AddRange(partialNotifications);
                        dbContext.Notifications.AddRange(partialNotifications);
                        notifications.AddRange(partialNotifications);
                    }
                }
            }
            else if (docs.Count > 1)
            {
                var flowActions = docs.SelectMany(d => d.Observers).ToList();
                // The key joins the user id to the lowercased, trimmed email, so one user
                // observing three documents with differently cased addresses forms a single group
                // of three.
                var groupedFlowActions = flowActions.GroupBy(o => o.UserId.ToString() + new NotificationUserDto(o).EmailAddress.ToLowerInvariant().Trim());

                foreach (var group in groupedFlowActions)
                {
                    var firstItem = group.First();
                    using (getNotificationLanguage(firstItem))
                    {
                        var notification = await notificationRepository.CreateMultipleDocumentsAddedObserverNotificationsAsync(group.ToList());
                        notifications.Add(notification);
                    }
                }

                // In this branch the notices are added to the context but not to any document's
                // Notifications list, and this method creates no NotificationDocument rows for
                // them.
                dbContext.AddRange(notifications);
            }
            return notifications;
        }

        /// <summary>
        /// Tells every observer that a flow action was completed. The action type chooses the
        /// subject key and the template: signers and sign rules use the signature template,
        /// approvers and approver rules use the approval one. For plain signers and approvers the
        /// actor comes from the action. For rules, which can have several users, the user argument
        /// is taken as the actor.
        /// </summary>
        public async Task NotifyObserversCompletedActionAsync(Document doc, FlowAction flowAction, User user)
        {
            foreach (var observer in doc.Observers)
            {
                using (getNotificationLanguage(observer))
                {
                    // This is the display name of the observer's own user, not of the actor.
                    var signerSocialName = socialNameFormatter.GetDisplayName(observer.User);
                    User signerUser;
                    string subjectResourceName;
                    bool approval = false;
                    switch (flowAction)
                    {
                        case Signer signer:
                            signerUser = signer.User;
                            subjectResourceName = DocumentSignedSubjectResource;
                            break;
                        case Approver approver:
                            signerUser = approver.User;
                            subjectResourceName = DocumentApprovedSubjectResource;
                            approval = true;
                            break;
                        case SignRule:
                            signerUser = user;
                            subjectResourceName = DocumentSignedSubjectResource;
                            break;
                        case ApproverRule:
                            signerUser = user;
                            subjectResourceName = DocumentApprovedSubjectResource;
                            approval = true;
                            break;
                        default:
                            throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
                    }

                    // Any {0} in the localized text receives the document name.
                    var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Validation, subjectResourceName), doc.Name);

                    var mail = approval
                        ? await signerMailFormatter.FormatApprovalCompletedNotificationAsync(subject, doc, signerUser, observer.Id, observerTicketProvider, signerSocialName)
                        : await signerMailFormatter.FormatSignatureCompletedNotificationAsync(subject, doc, signerUser, observer.Id, observerTicketProvider, signerSocialName);

                    var notification = await notificationRepository.CreateDocumentActionObserverNotificationAsync(observer, doc, NotificationType.DocumentCompleted, mail.Subject, mail.Content);
                    doc.Notifications.Add(notification);
                    dbContext.Notifications.Add(notification);
                    createNotificationDocuments(notification, doc);
                }
            }
        }

        /// <summary>
        /// Notifies participants, observers and the creator that a document was refused. When the
        /// document is no longer Running, flow-action participants are left out, so only observers
        /// and the creator are notified. Otherwise only participants whose action is Pending or
        /// Concluded are included.
        /// </summary>
        public async Task NotifyDocumentRefusedAsync(Document doc, Agent rejector, string reason)
        {
            var excludeFlowActions = doc.Status != DocumentStatus.Running;
            var notificationUsers = getNotificationUsersForAllDocumentParticipants(doc, excludeFlowActions, filterPendingOrCompletedActions: true);

            foreach (var recipient in notificationUsers)
            {
                using (getNotificationLanguage(recipient.NotificationLanguage))
                {
                    var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Validation, "DocumentRefused"), doc.Name);
                    // An observer id exists only for observer recipients; for everyone else null
                    // is passed to the formatter.
                    var mail = await signerMailFormatter.FormatDocumentRefusalNotificationAsync(subject, doc, rejector, reason, recipient.Observer?.Id, observerTicketProvider, socialNameFormatter.GetDisplayName(recipient));
                    var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc, recipient, NotificationType.RefusedDocument, mail.Subject, mail.Content, true);

                    doc.Notifications.Add(notification);
                    dbContext.Notifications.Add(notification);
                    createNotificationDocuments(notification, doc);
                }
            }
        }

        /// <summary>
        /// Notifies recipients about a new document version and returns the notices, already added
        /// to the document and the context but not saved. NotifyParticipantsOnAddedVersion decides
        /// whether filtered participants and the creator are included, or only observers.
        /// </summary>
        public async Task<List<Notification>> NotifyDocumentVersionAddedAsync(Document doc, string oldName, Agent uploader)
        {
            var notifications = new List<Notification>();

            var notificationUsers = getNotificationUsersForActiveParticipantsOrObservers(doc, appGeneralConfig.Value.NotifyParticipantsOnAddedVersion);

            foreach (var notificationUser in notificationUsers)
            {
                using (getNotificationLanguage(notificationUser.NotificationLanguage))
                {
                    var subject = customLocalizerService.GetOrDefault(CustomLocalizers.Validation, "DocumentVersionAdded");
                    var mail = await signerMailFormatter.FormatDocumentVersionAddedNotificationAsync(subject, doc, oldName, uploader, notificationUser, observerTicketProvider);
                    var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc, notificationUser, NotificationType.DocumentVersionAdded, mail.Subject, mail.Content, true);

                    doc.Notifications.Add(notification);
                    notifications.Add(notification);
                    dbContext.Notifications.Add(notification);
                    createNotificationDocuments(notification, doc);
                }
            }
            return notifications;
        }

        /// <summary>
        /// Flow edits are announced to observers only; this method sends participants nothing.
        /// </summary>
        public async Task NotifyEditedFlowAsync(Document doc, DocumentEventFlowEditedDetails editedDetails)
        {
            await notifyObserversEditedFlowAsync(doc, editedDetails);
        }

        private async Task notifyObserversEditedFlowAsync(Document doc, DocumentEventFlowEditedDetails editedDetails)
        {
            foreach (var observer in doc.Observers)
            {
                using (getNotificationLanguage(observer))
                {
                    var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Validation, "DocumentFlowEdited"), doc.Name);
                    var mail = await signerMailFormatter.FormatEditedFlowAsync(subject, doc, observer.Id, editedDetails, business.CurrentAgent, observerTicketProvider, socialNameFormatter.GetDisplayName(observer.User));
                    var notification = await notificationRepository.CreateDocumentActionObserverNotificationAsync(observer, doc, NotificationType.DocumentFlowEdited, mail.Subject, mail.Content);

                    doc.Notifications.Add(notification);
                    dbContext.Notifications.Add(notification);
                    createNotificationDocuments(notification, doc);
                }
            }
        }

        public async Task NotifyDocumentInformationUpdatedAsync(Document doc, Agent agent, DocumentEventInformationEditedDetailsJson details)
        {
            // Returns at once unless the name, description, tags or expiration date changed, so
            // edits to any other field notify nobody.
            if (!details.HasChangedName && !details.HasChangedDescription && !details.HasChangedTags && !details.HasChangedExpirationDate) return;

            // Recipients depend on NotifyParticipantsOnDocumentInformationUpdates: observers only
            // when it is false; otherwise Pending or Concluded participants, observers and the
            // creator.
            var notificationUsers = getNotificationUsersForActiveParticipantsOrObservers(doc, appGeneralConfig.Value.NotifyParticipantsOnDocumentInformationUpdates);

            foreach (var notificationUser in notificationUsers)
            {
                using (getNotificationLanguage(notificationUser.NotificationLanguage))
                {
                    var notifications = await notificationRepository.CreateDocumentInformationUpdatedNotificationsAsync(doc, agent, notificationUser, details);

                    doc.Notifications.AddRange(notifications);
                    dbContext.Notifications.AddRange(notifications);
                    await createNotificationDocumentsAsync(notifications, doc);
                }
            }
        }

        public async Task NotifyAllParticipantsConcludedDocumentAsync(Document doc)
        {
            // No status filter is applied here, so every flow-action participant is notified of
            // the conclusion, whatever the state of its action.
            var notificationUsers = getNotificationUsersForAllDocumentParticipants(doc);

            foreach (var notificationUser in notificationUsers)
            {
                using (getNotificationLanguage(notificationUser.NotificationLanguage))
                {
                    var notifications = await notificationRepository.CreateDocumentConcludedNotificationsAsync(doc, notificationUser);

                    doc.Notifications.AddRange(notifications);
                    dbContext.Notifications.AddRange(notifications);
                    await createNotificationDocumentsAsync(notifications, doc);
                }
            }
        }

        /// <summary>
        /// Each operator email that already has a DocumentConcluded notice on this document,
        /// compared case-insensitively, is skipped. An operator who is also a participant notified
        /// earlier therefore gets no second notice.
        /// </summary>
        public async Task NotifyOperatorsConcludedDocumentAsync(Document doc)
        {
            var alreadyNotifiedEmails = doc.Notifications
                .Where(n => n.Type == NotificationType.DocumentConcluded)
                .Select(n => n.Recipient);

            await createOperatorConcludedNotificationsAsync(doc, alreadyNotifiedEmails);
        }

        /// <summary>
        /// Creates one conclusion notice for each distinct operator email among the document's
        /// participants, comparing emails case-insensitively. Addresses in alreadyNotified are
        /// skipped, and null entries are dropped before the set is built. Example: two participants
        /// whose operator emails differ only in case form one group, and that group is skipped when
        /// either spelling was already notified.
        /// </summary>
        private async Task<List<Notification>> createOperatorConcludedNotificationsAsync(Document doc, IEnumerable<string?> alreadyNotified)
        {
            var notified = new HashSet<string>(
                alreadyNotified.Where(e => e != null)!,
                StringComparer.OrdinalIgnoreCase);
            var notifications = new List<Notification>();

            foreach (var emailGroup in DocumentParticipant.Of(doc)
                .Where(p => !string.IsNullOrWhiteSpace(p.OperatorEmail))
                .GroupBy(p => p.OperatorEmail!, StringComparer.OrdinalIgnoreCase))
            {
                // HashSet.Add returns false for an email already present, which skips that group;
                // adding the email also keeps later groups from repeating it.
                if (!notified.Add(emailGroup.Key)) continue;

                // The operator gets the language of the first participant in the group whose flow
                // action is notifiable and reports a language. If none does, null goes to the
                // culture lookup.
                var operatorLanguage = emailGroup
                    .Select(p => p.FlowAction is IUserNotifiable n ? n.GetNotificationLanguage(p.RuleUserId) : null)
                    .FirstOrDefault(l => l.HasValue);

                using var _ = getNotificationLanguage(operatorLanguage);
                var operatorNotifications = await notificationRepository.CreateDocumentConcludedNotificationsAsync(
                    doc, emailGroup.Key);

                doc.Notifications.AddRange(operatorNotifications);
                dbContext.Notifications.AddRange(operatorNotifications);
                await createNotificationDocumentsAsync(operatorNotifications, doc);
                notifications.AddRange(operatorNotifications);
            }

            return notifications;
        }

        /// <summary>
        /// Sends conclusion notices to extra notified emails. Repeated emails in the list are
        /// handled once, compared case-insensitively. An email that already has a DocumentConcluded
        /// notice on the document is skipped, and a null or empty list does nothing.
        /// </summary>
        public async Task NotifyNotifiedEmailsConcludedDocumentAsync(Document doc, List<NotifiedEmailData> notifiedEmails)
        {
            if (notifiedEmails?.Count > 0)
            {
                var handledEmails = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                foreach (var notified in notifiedEmails)
                    if (handledEmails.Add(notified.Email)
                        && !doc.Notifications.Exists(n => n.Type == NotificationType.DocumentConcluded
                            && n.Recipient.Equals(notified.Email, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        using (getNotificationLanguage(notified.NotificationLanguage))
                        {
                            var notifications = await notificationRepository.CreateDocumentConcludedNotificationsAsync(doc, notified.Email);

                            doc.Notifications.AddRange(notifications);
                            dbContext.Notifications.AddRange(notifications);
                            await createNotificationDocumentsAsync(notifications, doc);
                        }
                    }
            }
        }

        /// <summary>
        /// Schedules one welcome-email job per distinct user among the participants, including
        /// every user of each rule, whose User is flagged to receive a welcome message. Observers
        /// are not considered. The HashSet removes duplicates, so a user who both signs and
        /// approves is scheduled once, and an unknown action type throws NotSupportedException.
        /// </summary>
        public void NotifyUsersThatShouldReceiveWelcomeMessage(Document doc)
        {
            var userIdsToNotify = new HashSet<Guid>();
            doc.FlowActions.ForEach(fa =>
            {
                switch (fa)
                {
                    case Signer signer:
                        if (signer.User.ShouldReceiveWelcomeMessage) userIdsToNotify.Add(signer.UserId);
                        break;
                    case Approver approver:
                        if (approver.User.ShouldReceiveWelcomeMessage) userIdsToNotify.Add(approver.UserId);
                        break;
                    case SignRule signRule:
                        foreach (var user in signRule.SignRuleUsers)
                            if (user.User.ShouldReceiveWelcomeMessage) userIdsToNotify.Add(user.UserId);
                        break;
                    case ApproverRule approverRule:
                        userIdsToNotify.UnionWith(approverRule.ApproverRuleUsers
                            .Where(user => user.User.ShouldReceiveWelcomeMessage)
                            .Select(user => user.UserId));
                        break;
                    default:
                        throw new NotSupportedException($"Unsupported type: {fa.GetType()}");
                }
            });

            // A negative setting is clamped, so -5 minutes schedules the jobs with no delay.
            var welcomeMessageDelayInMinutes = Math.Max(appGeneralConfig.Value.ParticipantWelcomeMessageIntervalInMinutes, 0);
            foreach (var id in userIdsToNotify)
                jobScheduler.Schedule<INotifyJob>(j =>
                        j.RunSendWelcomeEmailAsync(id, null, null, JobCancellationToken.Null),
                    TimeSpan.FromMinutes(welcomeMessageDelayInMinutes));
        }

        /// <summary>
        /// Each observer gets conclusion notices from the repository's observer overload, inside
        /// that observer's own language context.
        /// </summary>
        public async Task NotifyObserversConcludedDocumentAsync(Document doc)
        {
            foreach (var observer in doc.Observers)
            {
                using (getNotificationLanguage(observer))
                {
                    var notifications = await notificationRepository.CreateDocumentConcludedNotificationsAsync(observer);

                    doc.Notifications.AddRange(notifications);
                    dbContext.Notifications.AddRange(notifications);
                    await createNotificationDocumentsAsync(notifications, doc);
                }
            }
        }

        /// <summary>
        /// Notifies every participant, whatever its action status, plus observers and the creator,
        /// that the document was deleted. The notices are added to the context but not saved.
        /// </summary>
        public async Task NotifyDeletedDocumentAsync(Document doc)
        {
            var notificationUsers = getNotificationUsersForAllDocumentParticipants(doc);

            foreach (var notificationUser in notificationUsers)
            {
                using (getNotificationLanguage(notificationUser.NotificationLanguage))
                {
                    var notification = await notificationRepository.CreateDocumentDeletedNotificationsAsync(doc, notificationUser);

                    doc.Notifications.AddRange(notification);
                    await dbContext.Notifications.AddRangeAsync(notification);
                    await createNotificationDocumentsAsync(notification, doc);
                }
            }
        }

        /// <summary>
        /// Cancellation, pause, resume and expiry share one recipient set: participants whose
        /// action is Pending or Concluded, every observer, and the creator when it is a User. Each
        /// recipient gets one mail carrying the reason, and its observer id when it is an observer.
        /// </summary>
        public async Task NotifyCanceledDocumentAsync(Document doc, Agent canceledBy, string reason)
        {
            var notificationUsers = getNotificationUsersForAllDocumentParticipants(doc, filterPendingOrCompletedActions: true);

            foreach (var recipient in notificationUsers)
            {
                using (getNotificationLanguage(recipient.NotificationLanguage))
                {
                    var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Validation, "DocumentCanceled"), doc.Name);
                    var mail = await signerMailFormatter.FormatCanceledDocumentAsync(subject, doc, canceledBy,
                        recipient.Observer?.Id, reason, observerTicketProvider, socialNameFormatter.GetDisplayName(recipient));
                    var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc, recipient, NotificationType.DocumentCancelled, mail.Subject, mail.Content, true);

                    doc.Notifications.Add(notification);
                    dbContext.Notifications.Add(notification);
                    createNotificationDocuments(notification, doc);
                }
            }
        }

        /// <summary>
        /// Uses the same recipients and staging as cancellation, with the pausing agent and the
        /// reason passed to the mail.
        /// </summary>
        public async Task NotifyPausedDocumentAsync(Document doc, Agent pausedBy, string reason)
        {
            var notificationUsers = getNotificationUsersForAllDocumentParticipants(doc, filterPendingOrCompletedActions: true);

            foreach (var recipient in notificationUsers)
            {
                using (getNotificationLanguage(recipient.NotificationLanguage))
                {
                    var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Validation, "DocumentPaused"), doc.Name);
                    var mail = await signerMailFormatter.FormatPausedDocumentAsync(subject, doc, pausedBy,
                        recipient.Observer?.Id, reason, observerTicketProvider, socialNameFormatter.GetDisplayName(recipient));
                    var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc, recipient, NotificationType.DocumentPaused, mail.Subject, mail.Content, true);

                    doc.Notifications.Add(notification);
                    dbContext.Notifications.Add(notification);
                    createNotificationDocuments(notification, doc);
                }
            }
        }

        /// <summary>
        /// Uses the same recipients as cancellation; a resumed document has no reason argument.
        /// </summary>
        public async Task NotifyResumedDocumentAsync(Document doc, Agent resumedBy)
        {
            var notificationUsers = getNotificationUsersForAllDocumentParticipants(doc, filterPendingOrCompletedActions: true);

            foreach (var recipient in notificationUsers)
            {
                using (getNotificationLanguage(recipient.NotificationLanguage))
                {
                    var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Validation, "DocumentResumed"), doc.Name);
                    var mail = await signerMailFormatter.FormatResumedDocumentAsync(subject, doc, resumedBy,
                        recipient.Observer?.Id, observerTicketProvider, socialNameFormatter.GetDisplayName(recipient));
                    var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc, recipient, NotificationType.DocumentResumed, mail.Subject, mail.Content, true);

                    doc.Notifications.Add(notification);
                    dbContext.Notifications.Add(notification);
                    createNotificationDocuments(notification, doc);
                }
            }
        }

        /// <summary>
        /// Uses the same recipients as cancellation; no agent is named because expiry has none.
        /// </summary>
        public async Task NotifyExpiredDocumentAsync(Document doc)
        {
            var notificationUsers = getNotificationUsersForAllDocumentParticipants(doc, filterPendingOrCompletedActions: true);

            foreach (var recipient in notificationUsers)
            {
                using (getNotificationLanguage(recipient.NotificationLanguage))
                {
                    var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Validation, "DocumentExpired"), doc.Name);
                    var mail = await signerMailFormatter.FormatExpiredDocumentNotificationAsync(subject, doc, recipient.Observer?.Id, observerTicketProvider, socialNameFormatter.GetDisplayName(recipient));
                    var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc, recipient, NotificationType.DocumentExpired, mail.Subject, mail.Content, true);
                    doc.Notifications.Add(notification);
                    dbContext.Notifications.AddRange(notification);
                    createNotificationDocuments(notification, doc);
                }
            }
        }

        /// <summary>
        /// Builds the recipient list keyed by email with the dictionary's default case-sensitive
        /// comparison, so a later entry replaces an earlier one with the same address. Participants
        /// come first unless excluded, optionally filtered to Pending or Concluded actions.
        /// Observers come next and overwrite a participant with the same address, and the creator
        /// is added last only if its address is still missing. Example: a signer and an observer
        /// sharing an address leave one observer entry.
        /// </summary>
        private List<NotificationUserObserverDto> getNotificationUsersForAllDocumentParticipants(Document doc, bool excludeFlowActions = false, bool filterPendingOrCompletedActions = false)
        {
            var notificationUsersDict = new Dictionary<string, NotificationUserObserverDto>();

            if (!excludeFlowActions)
            {
                doc.FlowActions.ForEach(fa =>
                {
                    if (filterPendingOrCompletedActions && fa.Status != ActionStatus.Pending && fa.Status != ActionStatus.Concluded)
                        return;
                    switch (fa)
                    {
                        case Signer signer:
                            var signerUser = new NotificationUserObserverDto(signer);
                            notificationUsersDict[signerUser.EmailAddress] = signerUser;
                            break;
                        case Approver approver:
                            var approverUser = new NotificationUserObserverDto(approver);
                            notificationUsersDict[approverUser.EmailAddress] = approverUser;
                            break;
                        case SignRule signRule:
                            foreach (var user in signRule.SignRuleUsers)
                            {
                                var signRuleUser = new NotificationUserObserverDto(user);
                                notificationUsersDict[signRuleUser.EmailAddress] = signRuleUser;
                            }
                            break;
                        case ApproverRule approverRule:
                            approverRule.ApproverRuleUsers.ForEach(approverRuleUser =>
                            {
                                var user = new NotificationUserObserverDto(approverRuleUser);
                                notificationUsersDict[user.EmailAddress] = user;
                            });
                            break;
                        default:
                            // Unlike the other switches in this class, an unknown action type here
                            // raises a plain Exception that names the action id.
                            throw new Exception($"Unsupported flowActionType: {fa.Id}");
                    }
                });
            }

            doc.Observers.ForEach(o =>
            {
                var observerUser = new NotificationUserObserverDto(o);
                notificationUsersDict[observerUser.EmailAddress] = observerUser;
            });

            // The creator is added only when it is a User. Other agent kinds, and creators whose
            // address is already present, are skipped.
            if (doc.CreatedBy is User creatorUser && !notificationUsersDict.ContainsKey(creatorUser.EmailAddress))
                notificationUsersDict[creatorUser.EmailAddress] = new NotificationUserObserverDto(creatorUser);

            return notificationUsersDict.Values.ToList();
        }

        /// <summary>
        /// With includeParticipants false only observers are returned, without the creator. With
        /// true the filtered all-participants list is used, which includes the creator.
        /// </summary>
        private List<NotificationUserObserverDto> getNotificationUsersForActiveParticipantsOrObservers(Document doc, bool includeParticipants)
        {
            if (!includeParticipants)
                return doc.Observers.ConvertAll(o => new NotificationUserObserverDto(o));

            return getNotificationUsersForAllDocumentParticipants(doc, filterPendingOrCompletedActions: true);
        }

        /// <summary>
        /// Builds invoice notifications in the default culture and returns them, with the invoice's
        /// payment attachment passed to the formatter. Unlike the reminder, charge-failed and
        /// receipt methods below, this method does not itself add, save or queue anything.
        /// </summary>
        public async Task<List<Notification>> NotifyInvoiceAsync(Invoice invoice)
        {
            using var cultureContext = generalConfig.Value.GetDefaultCultureInfo().CreateContext(null);

            var notifiedEmails = await billingService.GetSubscriptionNotifiedEmailsAsync(invoice.Subscription);

            var invoiceAttachment = GetInvoiceAttachment(invoice);
            // The final flag is true for every status other than Pending.
            var (subject, content) = mailFormatter.FormatInvoice(invoice, invoiceAttachment!, invoice.Status != InvoiceStatus.Pending);

            // BusinessService.IntToGuid turns the integer invoice id into a Guid, which is used as
            // the notification's external id.
            var externalId = business.IntToGuid(invoice.Id);
            return await notificationRepository.CreateInvoiceNotificationsAsync(externalId, notifiedEmails, subject, content, true);
        }

        /// <summary>
        /// Sends an access-request mail to the configured address. A missing address throws before
        /// the try block, so that error reaches the caller. Any exception while formatting,
        /// creating, saving or enqueuing is logged and reported as false instead.
        /// </summary>
        public async Task<bool> NotifyAccessRequestAsync(User user)
        {
            var recipient = appGeneralConfig.Value.AccessRequestEmailAddress;

            if (string.IsNullOrEmpty(appGeneralConfig.Value.AccessRequestEmailAddress))
                throw exception.Api(ErrorCodes.AccessRequestEmailAddressNotSet);

            try
            {
                var content = mailFormatter.FormatAccessRequest(user);
                var notification = await notificationRepository.CreateRequestAccessNotificationAsync(recipient,
                    content);
                dbContext.Notifications.Add(notification);
                await dbContext.SaveChangesAsync();
                jobScheduler.Enqueue(notification);
                return true;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error requesting access for user {UserId}", user?.Id);
                return false;
            }
        }

        /// <summary>
        /// Picks the attachment for the invoice's selected payment method from its pending gateway
        /// invoice. A bank slip becomes a regular attachment with a localized file name, and a Pix
        /// QR code becomes an image named pixqrcode embedded in the body. Any other method, a
        /// missing gateway invoice or an empty storage id returns null.
        /// </summary>
        public NotificationAttachment? GetInvoiceAttachment(Invoice invoice)
        {
            var gatewayInvoice = invoiceRepository.GetPendingGatewayInvoice(invoice);
            if (invoice.SelectedPaymentMethod == PaymentMethodTypes.BankSlip)
            {
                if (!string.IsNullOrEmpty(gatewayInvoice?.BankSlipStorageId))
                {
                    return new NotificationAttachment()
                    {
                        Folder = BlobStorageFolders.BankSlip,
                        StorageId = gatewayInvoice.BankSlipStorageId,
                        FileName = customLocalizerService.GetOrDefault(CustomLocalizers.General, "BankSlipAttachmentFileName"),
                        MimeType = gatewayInvoice.BankSlipMimeType,
                        EmbeddedImage = false
                    };
                }
            }

            if (invoice.SelectedPaymentMethod == PaymentMethodTypes.Pix)
            {
                if (!string.IsNullOrEmpty(gatewayInvoice?.PixQrStorageId))
                {
                    return new NotificationAttachment()
                    {
                        Folder = BlobStorageFolders.PixQr,
                        StorageId = gatewayInvoice.PixQrStorageId,
                        FileName = "pixqrcode",
                        MimeType = gatewayInvoice.PixQrMimeType,
                        EmbeddedImage = true
                    };
                }
            }

            return null;
        }

        public async Task<System.Net.Mail.Attachment?> ConvertToEmailAttachmentAsync(NotificationAttachment? notificationAttachment)
        {
            // Returns null before storage is touched when the argument is null, when the storage
            // id, mime type or file name is empty, or when the folder is null.
            if (string.IsNullOrEmpty(notificationAttachment?.StorageId)
                || string.IsNullOrEmpty(notificationAttachment?.MimeType)
                || string.IsNullOrEmpty(notificationAttachment?.FileName)
                || notificationAttachment.Folder == null)
            {
                return null;
            }

            // The stream goes into the returned attachment; this method does not dispose it.
            var stream = await blobStorage.GetStreamAsync(notificationAttachment.Folder.Value, notificationAttachment.StorageId);

            var attachment = CreateAttachment(stream, notificationAttachment.FileName!, notificationAttachment.MimeType!);
            // The file name doubles as ContentId, and Inline follows EmbeddedImage, so the Pix QR
            // image is inline while the bank slip is not.
            attachment.ContentId = notificationAttachment.FileName;
            attachment.ContentDisposition!.Inline = notificationAttachment.EmbeddedImage;

            return attachment;
        }

        /// <summary>
        /// Charge-failure notices are created, saved and then queued, so jobs are queued only after
        /// the save succeeds.
        /// </summary>
        public async Task NotifyInvoiceChargeFailedAsync(Invoice invoice)
        {
            using var cultureContext = generalConfig.Value.GetDefaultCultureInfo().CreateContext(null);

            var notifiedEmails = await billingService.GetSubscriptionNotifiedEmailsAsync(invoice.Subscription);

            var (subject, content) = mailFormatter.FormatFailedInvoiceCharge(invoice);
            var notifications = await notificationRepository.CreateFailedInvoiceChargedNotificationsAsync(notifiedEmails, subject, content);

            dbContext.Notifications.AddRange(notifications);
            await dbContext.SaveChangesAsync();

            notifications.ForEach(n => jobScheduler.Enqueue(n));
        }

        /// <summary>
        /// Follows the same order as the charge-failure path, with the payment attachment passed to
        /// the formatter and the invoice id turned into a Guid external id.
        /// </summary>
        public async Task NotifyInvoiceReminderAsync(Invoice invoice)
        {
            using var cultureContext = generalConfig.Value.GetDefaultCultureInfo().CreateContext(null);

            var notifiedEmails = await billingService.GetSubscriptionNotifiedEmailsAsync(invoice.Subscription);

            var invoiceAttachment = GetInvoiceAttachment(invoice);
            var (subject, content) = mailFormatter.FormatReminderInvoice(invoice, invoiceAttachment!);

            var externalId = business.IntToGuid(invoice.Id);
            var notifications = await notificationRepository.CreateReminderInvoiceNotificationsAsync(externalId, notifiedEmails, subject, content);

            dbContext.Notifications.AddRange(notifications);
            await dbContext.SaveChangesAsync();

            notifications.ForEach(n => jobScheduler.Enqueue(n));
        }

        /// <summary>
        /// As with NotifyInvoiceAsync, this method returns the notices without adding, saving or
        /// queuing them.
        /// </summary>
        public async Task<List<Notification>> NotifyInvoiceChargeSuccessAsync(Invoice invoice)
        {
            using var cultureContext = generalConfig.Value.GetDefaultCultureInfo().CreateContext(null);

            var notifiedEmails = await billingService.GetSubscriptionNotifiedEmailsAsync(invoice.Subscription);

            var (subject, content) = mailFormatter.FormatSuccessInvoiceCharge(invoice);
            return await notificationRepository.CreateSuccessInvoiceChargedNotificationsAsync(notifiedEmails, subject, content);
        }

        public async Task<List<string>> GetReceiptNotifiedEmailsAsync(Receipt receipt)
        {
            return await billingService.GetSubscriptionNotifiedEmailsAsync(receipt.Invoice.Subscription);
        }

        public async Task NotifyReceiptIssuedAsync(Receipt receipt, List<string>? recipients = null)
        {
            using var cultureContext = generalConfig.Value.GetDefaultCultureInfo().CreateContext(null);

            // A supplied recipients list replaces the subscription's notified emails. Only null
            // falls back to them, so an empty list sends nothing.
            var notifiedEmails = recipients ?? await billingService.GetSubscriptionNotifiedEmailsAsync(receipt.Invoice.Subscription);

            var (subject, content) = mailFormatter.FormatReceipt(receipt);
            var notifications = await notificationRepository.CreateReceiptNotificationsAsync(receipt.Id, notifiedEmails, subject, content);

            dbContext.Notifications.AddRange(notifications);
            await dbContext.SaveChangesAsync();

            notifications.ForEach(n => jobScheduler.Enqueue(n));
        }

        public async Task BatchNotificationAsync(BatchNotificationRequest request, User? user = null)
        {
            // Returns without querying when the request is null or has no document ids; otherwise
            // the documents are loaded and passed on.
            if (request?.DocumentIds == null || request.DocumentIds.Count == 0) return;
            var docs = await documentRepository.SelectByIdsAsync(request.DocumentIds);
            await BatchNotificationAsync(request, docs, user);
        }

        /// <summary>
        /// Announces a batch action in two phases, each saved and then queued. Phase one sends a
        /// generic batch notice, once per distinct email, to pending participants and observers of
        /// documents that are neither concluded nor being deleted, skipping the acting user; it
        /// also sends operator notices for steps deferred during the batch. Phase two sends grouped
        /// conclusion or deletion notices. Deletion batches send nothing when
        /// DisableNotifyParticipantsOnDocumentDeleted is set.
        /// </summary>
        public async Task BatchNotificationAsync(BatchNotificationRequest request, List<Document> docs, User? user = null)
        {
            if (request == null || docs.Count == 0) return;
            if (request.ActionType == DocumentBatchActionTypes.DocumentDeleted && appGeneralConfig.Value.DisableNotifyParticipantsOnDocumentDeleted)
                return;

            // Without an explicit user, the current user agent acts. Its Id is compared with each
            // recipient's UserId so the actor is not notified.
            var docSigner = user ?? business.UserAgent();

            // userDict is keyed by exact email strings and keeps the first DTO for each email.
            // userDictConcludedDocs collects the per-recipient document lists used in phase two.
            var userDict = new Dictionary<string, NotificationUserDto>();
            var userDictConcludedDocs = new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>();
            var notificationList = new List<Notification>();

            foreach (var doc in docs)
            {
                foreach (var fa in doc.FlowActions)
                {
                    NotificationUserDto notificationUser;
                    ParticipantNotificationDto flowActionDto;
                    switch (fa)
                    {
                        case Signer signer:
                            notificationUser = new(signer);

                            // A participant goes to phase two when the document is concluded, or
                            // when the batch deletes it and this action is not
                            // ExternallyConcluded. An ExternallyConcluded action on a deleted
                            // document falls into the else branch, where its non-Pending status
                            // skips it.
                            if (doc.IsConcluded || (request.ActionType == DocumentBatchActionTypes.DocumentDeleted && fa.Status != ActionStatus.ExternallyConcluded))
                            {
                                flowActionDto = new()
                                {
                                    Doc = doc,
                                    Type = ParticipantNotificationType.FlowActionSigner,
                                    FlowActionId = fa.Id
                                };
                                addBatchFlowActionNotificationUserDict(userDictConcludedDocs, notificationUser, flowActionDto);
                            }
                            else
                            {
                                // continue moves on to the next flow action. When pending notices
                                // are disabled or the signer is not Pending, no phase-one notice
                                // is added.
                                if (request.DisablePendingActionNotifications || signer.Status != ActionStatus.Pending)
                                    continue;

                                addBatchNotificationUserDict(userDict, notificationUser);
                            }

                            break;

                        case Approver approver:
                            notificationUser = new(approver);

                            if (doc.IsConcluded || (request.ActionType == DocumentBatchActionTypes.DocumentDeleted && fa.Status != ActionStatus.ExternallyConcluded))
                            {
                                flowActionDto = new()
                                {
                                    Doc = doc,
                                    Type = ParticipantNotificationType.FlowActionApprover,
                                    FlowActionId = fa.Id
                                };
                                addBatchFlowActionNotificationUserDict(userDictConcludedDocs, notificationUser, flowActionDto);
                            }
                            else
                            {
                                if (request.DisablePendingActionNotifications || approver.Status != ActionStatus.Pending)
                                    continue;

                                addBatchNotificationUserDict(userDict, notificationUser);
                            }

                            break;

                        case SignRule signRule:
                            foreach (var signRuleUser in signRule.SignRuleUsers)
                            {
                                notificationUser = new(signRuleUser);
                                if (doc.IsConcluded || (request.ActionType == DocumentBatchActionTypes.DocumentDeleted && fa.Status != ActionStatus.ExternallyConcluded))
                                {
                                    flowActionDto = new()
                                    {
                                        Doc = doc,
                                        Type = ParticipantNotificationType.FlowActionSigner,
                                        FlowActionId = fa.Id,
                                        RuleUserId = signRuleUser.Id
                                    };
                                    addBatchFlowActionNotificationUserDict(userDictConcludedDocs, notificationUser, flowActionDto);
                                }
                                else
                                {
                                    // For rules, the rule's own status is checked, and each rule
                                    // user must also have neither signed nor refused.
                                    if (request.DisablePendingActionNotifications || signRule.Status != ActionStatus.Pending)
                                        continue;

                                    if (!signRuleUser.SignatureDate.HasValue
                                        && !signRuleUser.RefusalDate.HasValue)
                                        addBatchNotificationUserDict(userDict, notificationUser);
                                }
                            }
                            break;

                        case ApproverRule approverRule:
                            foreach (var approverRuleUser in approverRule.ApproverRuleUsers)
                            {
                                notificationUser = new(approverRuleUser);
                                if (doc.IsConcluded || (request.ActionType == DocumentBatchActionTypes.DocumentDeleted && fa.Status != ActionStatus.ExternallyConcluded))
                                {
                                    addBatchFlowActionNotificationUserDict(userDictConcludedDocs, notificationUser, new ParticipantNotificationDto()
                                    {
                                        Doc = doc,
                                        Type = ParticipantNotificationType.FlowActionApprover,
                                        FlowActionId = fa.Id,
                                        RuleUserId = approverRuleUser.Id
                                    });
                                }
                                else if (!request.DisablePendingActionNotifications && approverRule.Status == ActionStatus.Pending && !approverRuleUser.IsApproved && !approverRuleUser.IsRefused)
                                {
                                    addBatchNotificationUserDict(userDict, notificationUser);
                                }
                            }
                            break;
                    }
                }

                foreach (var observer in doc.Observers)
                {
                    var observerUser = new NotificationUserDto(observer);
                    // Observers of concluded or deleted documents go to phase two with their
                    // observer id; otherwise they receive the phase-one notice.
                    if (doc.IsConcluded || request.ActionType == DocumentBatchActionTypes.DocumentDeleted)
                    {
                        var observerDto = new ParticipantNotificationDto()
                        {
                            Doc = doc,
                            Type = ParticipantNotificationType.Observer,
                            ObserverId = observer.Id
                        };
                        addBatchFlowActionNotificationUserDict(userDictConcludedDocs, observerUser, observerDto);
                    }
                    else addBatchNotificationUserDict(userDict, observerUser);
                }

                // The creator is listed only for concluded documents. It then gets the phase-two
                // notice, a conclusion notice in ordinary batches or a deletion notice in deletion
                // batches.
                if (doc.IsConcluded)
                {
                    if (doc.CreatedBy is User creatorUser)
                    {
                        var creatorNotificationUser = new NotificationUserObserverDto(creatorUser);
                        var creatorDto = new ParticipantNotificationDto()
                        {
                            Doc = doc,
                            Type = ParticipantNotificationType.DocumentCreator
                        };
                        addBatchFlowActionNotificationUserDict(userDictConcludedDocs, creatorNotificationUser, creatorDto);
                    }
                }
            }

            foreach (var (userEmail, notifiedUser) in userDict)
            {
                using (getNotificationLanguage(notifiedUser.NotificationLanguage))
                {
                    if (docSigner.Id != notifiedUser.UserId)
                    {
                        var not = await notificationRepository.CreateBatchNotificationAsync(
                            socialNameFormatter.GetDisplayName(docSigner), userEmail, notifiedUser.UserId, request.ActionType, socialNameFormatter.GetDisplayName(notifiedUser));
                        dbContext.Notifications.Add(not);
                        notificationList.Add(not);
                    }
                }
            }

            // Deferred step releases for these documents are drained here, so their operator
            // notices are saved and queued together with phase one.
            notificationList.AddRange(await notifyOperatorsOfStepsReleasedInBatchAsync(docs));
            await dbContext.SaveChangesAsync();
            notificationList.ForEach(n => jobScheduler.Enqueue(n));

            // The list is reused for phase two, and clearing it keeps phase-one notifications from
            // being enqueued a second time.
            notificationList.Clear();
            userDict.Clear();

            // concludedDocs is true for deletion batches. Trace: a delete batch passes
            // concludedDocuments false and documentDeleted true, and any other batch passes
            // concludedDocuments true and documentDeleted false.
            var concludedDocs = request.ActionType == DocumentBatchActionTypes.DocumentDeleted;
            notificationList = await CreateNotificationsAsync(userDictConcludedDocs, !concludedDocs, concludedDocs);
            await dbContext.SaveChangesAsync();
            notificationList.ForEach(n => jobScheduler.Enqueue(n));
        }

        private void addBatchNotificationUserDict(Dictionary<string, NotificationUserDto> userDict, NotificationUserDto notificationUser)
        {
            // Keeps the first DTO for each exact email string; later participants with the same
            // address are ignored.
            if (!userDict.ContainsKey(notificationUser.EmailAddress))
                userDict.Add(notificationUser.EmailAddress, notificationUser);
        }

        private void addBatchFlowActionNotificationUserDict(
            Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> userDict,
            NotificationUserDto notificationUser, ParticipantNotificationDto flowActionDto)
        {
            // The recipient's collection is created on first use with the configured
            // MaximumItemsInBatchNotifications, and key equality follows the dictionary's
            // comparer.
            if (!userDict.ContainsKey(notificationUser))
                userDict.Add(notificationUser, new(appGeneralConfig.Value.MaximumItemsInBatchNotifications));
            userDict[notificationUser].Add(flowActionDto);
        }

        public async Task SendPendingDocumentsNotificationAsync(string userEmail)
        {
            // Creates, saves and queues one pending-documents notice for the given email, in the
            // default culture.
            using var cultureContext = generalConfig.Value.GetDefaultCultureInfo().CreateContext(null);

            var not = await notificationRepository.CreatePendingDocumentsNotificationAsync(userEmail);
            dbContext.Notifications.Add(not);
            await dbContext.SaveChangesAsync();
            jobScheduler.Enqueue(not);
        }

        public Task<List<Notification>> CreateNotificationsAsync(
            Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> userNotificationsDict,
            bool concludedDocuments = false, bool documentDeleted = false)
        {
            // Converts the dictionary to key/value pairs. Dictionary enumeration order is not
            // guaranteed, so recipient processing order is not guaranteed either.
            return CreateNotificationsAsync(userNotificationsDict.ToList(), concludedDocuments, documentDeleted);
        }

        /// <summary>
        /// Creates the notifications for one document entry: a deletion notice when documentDeleted
        /// is set, otherwise the kind chosen by concludedDocumentsAsync. documentDeleted takes
        /// precedence over concludedDocuments. The result is added to the document, to the context
        /// and to a NotificationDocument link.
        /// </summary>
        private async Task<List<Notification>> createSingleActionNotificationsAsync(NotificationUserDto user, ParticipantNotificationDto userNotificationDto, bool concludedDocuments = false, bool documentDeleted = false)
        {
            List<Notification> notifications;
            if (documentDeleted)
            {
                notifications = await notificationRepository.CreateDocumentDeletedNotificationsAsync(userNotificationDto.Doc, user);
            }
            else
            {
                notifications = await concludedDocumentsAsync(user, userNotificationDto, concludedDocuments);
            }

            userNotificationDto.Doc.Notifications.AddRange(notifications);
            dbContext.Notifications.AddRange(notifications);
            await createNotificationDocumentsAsync(notifications, userNotificationDto.Doc);

            return notifications;
        }

        /// <summary>
        /// Chooses the notification by entry type. Signers and approvers get a conclusion notice
        /// when concludedDocuments is true, otherwise a pending signature or approval notice.
        /// Observers get a conclusion or added-observer notice with their observer id. The creator
        /// gets only a conclusion notice. A creator entry outside conclusion, or any other type,
        /// yields an empty list.
        /// </summary>
        private async Task<List<Notification>> concludedDocumentsAsync(NotificationUserDto user, ParticipantNotificationDto userNotificationDto, bool concludedDocuments)
        {
            var doc = userNotificationDto.Doc;

            switch (userNotificationDto.Type)
            {
                case ParticipantNotificationType.FlowActionSigner:
                    // Signer and approver entries must have FlowActionId set. The pending branch
                    // also passes the entry's RecipientType and rule user id.
                    return concludedDocuments
                        ? await notificationRepository.CreateDocumentConcludedNotificationsAsync(doc, user)
                        : await notificationRepository.CreatePendingSignatureNotificationsAsync(doc,
                        userNotificationDto.FlowActionId!.Value, user, userNotificationDto.RecipientType, userNotificationDto.RuleUserId);

                case ParticipantNotificationType.FlowActionApprover:
                    return concludedDocuments
                        ? await notificationRepository.CreateDocumentConcludedNotificationsAsync(doc, user)
                        : await notificationRepository.CreatePendingApprovalNotificationsAsync(doc,
                            user, userNotificationDto.FlowActionId!.Value, approverRuleUserId: userNotificationDto.RuleUserId);

                case ParticipantNotificationType.Observer:
                    return concludedDocuments
                        ? await notificationRepository.CreateDocumentConcludedNotificationsAsync(
                            doc, user.EmailAddress, user.UserId, socialNameFormatter.GetDisplayName(user), userNotificationDto.ObserverId!.Value)
                        : await notificationRepository.CreateAddedObserverNotificationsAsync(doc, user, userNotificationDto.ObserverId!.Value);
                case ParticipantNotificationType.DocumentCreator:
                    if (concludedDocuments)
                    {
                        return await notificationRepository.CreateDocumentConcludedNotificationsAsync(doc, user.EmailAddress, user.UserId, socialNameFormatter.GetDisplayName(user));
                    }
                    break;
            }
            return new();
        }

        /// <summary>
        /// Turns per-recipient document lists into notifications, each recipient in its own
        /// language. One entry gives a single-document notice. For several entries, if all have
        /// recipient type None they become one combined notice; otherwise None entries are combined
        /// and each entry of another type is sent on its own, staggered. Recipients with no entries
        /// are skipped. Operator notices are added afterwards for pending and conclusion runs, but
        /// not for deletions.
        /// </summary>
        public async Task<List<Notification>> CreateNotificationsAsync(
            List<KeyValuePair<NotificationUserDto, ParticipantNotificationCollectionDto>> userNotificationsDict,
            bool concludedDocuments = false, bool documentDeleted = false)
        {
            var notificationsCreated = new List<Notification>();
            foreach (var (user, notificationDtoGroup) in userNotificationsDict)
            {
                var userNotificationsDto = notificationDtoGroup?.Collection;
                using (getNotificationLanguage(user.NotificationLanguage))
                {
                    if (notificationDtoGroup != null && userNotificationsDto != null && userNotificationsDto.Count > 0)
                    {
                        if (userNotificationsDto.Count == 1)
                        {
                            var userNotificationDto = userNotificationsDto.First();
                            var notifications = await createSingleActionNotificationsAsync(user, userNotificationDto, concludedDocuments, documentDeleted);
                            notificationsCreated.AddRange(notifications);
                        }
                        else
                        {
                            // Example: entries typed None, None, Whatsapp, Email give one combined
                            // notice for the two None entries, then the Whatsapp entry and the
                            // Email entry individually in their own groups.
                            var groupedByRecipientType = userNotificationsDto.GroupBy(n => n.RecipientType);
                            if (groupedByRecipientType.Any(g => g.Key != ParticipantRecipientType.None))
                            {
                                // default recipient type is grouped, the other types are sent individually
                                foreach (var recipientGroup in groupedByRecipientType)
                                {
                                    if (recipientGroup.Key == ParticipantRecipientType.None)
                                    {
                                        var groupNotificationUserDto = new ParticipantNotificationCollectionDto(appGeneralConfig.Value.MaximumItemsInBatchNotifications);
                                        foreach (var userNotificationDto in recipientGroup)
                                        {
                                            groupNotificationUserDto.Add(userNotificationDto);
                                        }

                                        var notifications = await createNotificationForMultipleDocumentsAsync(user, groupNotificationUserDto, concludedDocuments, documentDeleted);
                                        notificationsCreated.AddRange(notifications);
                                    }
                                    else
                                    {
                                        // The delay counter restarts for each recipient-type
                                        // group. With a 30-second setting, the first entry of a
                                        // group gets no ScheduleDelay, the second gets 30 seconds
                                        // and the third gets 60.
                                        var delayInSeconds = appGeneralConfig.Value.UngroupedNotificationsDelayInSeconds;
                                        var currentDelay = 0;
                                        foreach (var userNotificationDto in recipientGroup)
                                        {
                                            var newNotifications = await createSingleActionNotificationsAsync(user, userNotificationDto, concludedDocuments, documentDeleted);
                                            if (currentDelay > 0)
                                            {
                                                newNotifications.ForEach(n => n.ScheduleDelay = TimeSpan.FromSeconds(currentDelay));
                                            }
                                            notificationsCreated.AddRange(newNotifications);
                                            currentDelay += delayInSeconds;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                var notifications = await createNotificationForMultipleDocumentsAsync(user, notificationDtoGroup, concludedDocuments, documentDeleted);
                                notificationsCreated.AddRange(notifications);
                            }
                        }
                    }
                }
            }

            // Centralized operator notices are created only when neither conclusion nor deletion
            // notices are being built.
            if (!concludedDocuments && !documentDeleted)
                notificationsCreated.AddRange(await createCentralizedOperatorNotificationsAsync(userNotificationsDict));

            if (concludedDocuments)
            {
                // Each recipient's own email counts as already notified for each of its documents,
                // so an operator whose email matches a recipient of that document gets no extra
                // conclusion notice.
                var operatorReleased = userNotificationsDict
                    .Where(kv => kv.Value?.Collection != null)
                    .SelectMany(kv => kv.Value!.Collection.Select(n => (Doc: n.Doc, OperatorEmail: kv.Key.EmailAddress)));
                foreach (var group in operatorReleased.GroupBy(x => x.Doc))
                    notificationsCreated.AddRange(await createOperatorConcludedNotificationsAsync(group.Key, group.Select(x => x.OperatorEmail)));
            }

            return notificationsCreated;
        }

        /// <summary>
        /// Only records the released step. Nothing is sent until BatchNotificationAsync processes a
        /// batch that contains this document.
        /// </summary>
        public void DeferOperatorsOfReleasedStepToBatchNotification(Document doc, int step)
            => stepsReleasedInBatch.Add((doc, step));

        /// <summary>
        /// Drains the deferred steps whose document is in this batch, then notifies each distinct
        /// operator email of participants that are Pending in that step. Documents are looked up by
        /// id, so the batch's own instances are used even if a different instance was recorded.
        /// docs must not repeat an id, because ToDictionary throws ArgumentException on a duplicate
        /// key.
        /// </summary>
        private async Task<List<Notification>> notifyOperatorsOfStepsReleasedInBatchAsync(List<Document> docs)
        {
            var docsById = docs.ToDictionary(d => d.Id);
            var deferred = stepsReleasedInBatch.Where(s => docsById.ContainsKey(s.Doc.Id)).ToList();
            stepsReleasedInBatch.RemoveAll(s => docsById.ContainsKey(s.Doc.Id));
            // Emails are lowercased before Distinct so each pair matches the keys stored in
            // notifiedCentralizedOperators.
            var releasedOperators = deferred
                .Select(s => (Doc: docsById[s.Doc.Id], s.Step))
                .SelectMany(s => DocumentParticipant.Of(s.Doc)
                    .Where(p => p.FlowAction.Step == s.Step && p.Status == ActionStatus.Pending
                        && !string.IsNullOrWhiteSpace(p.OperatorEmail))
                    .Select(p => (s.Doc, OperatorEmail: p.OperatorEmail!.ToLowerInvariant())))
                .Distinct()
                .ToList();

            return await notifyCentralizedOperatorsAsync(releasedOperators);
        }

        /// <summary>
        /// For signer and approver entries with a flow action id, finds the matching participant on
        /// the document and, when that participant has an operator email, collects the lowercased
        /// document/email pair once. Observer and creator entries, and entries without a matching
        /// participant, contribute nothing.
        /// </summary>
        private async Task<List<Notification>> createCentralizedOperatorNotificationsAsync(List<KeyValuePair<NotificationUserDto, ParticipantNotificationCollectionDto>> userNotificationsDict)
        {
            var releasedOperators = userNotificationsDict
                .Where(kv => kv.Value?.Collection != null)
                .SelectMany(kv => kv.Value!.Collection)
                .Where(n => (n.Type == ParticipantNotificationType.FlowActionSigner || n.Type == ParticipantNotificationType.FlowActionApprover) && n.FlowActionId.HasValue)
                .Select(n => (Doc: n.Doc, Participant: DocumentParticipant.Of(n.Doc).FirstOrDefault(p => p.Matches(n.FlowActionId!.Value, n.RuleUserId))))
                .Where(x => !string.IsNullOrWhiteSpace(x.Participant?.OperatorEmail))
                .Select(x => (x.Doc, OperatorEmail: x.Participant!.OperatorEmail!.ToLowerInvariant()))
                .Distinct()
                .ToList();

            return await notifyCentralizedOperatorsAsync(releasedOperators);
        }

        /// <summary>
        /// Creates one centralized operator notice for each pair not already in
        /// notifiedCentralizedOperators. Each notice is added to the document and the context,
        /// linked to the document, and recorded as a NotificationSent event with the operator
        /// email. CreateCentralizedOperatorNotificationAsync adds the pair to the set, so a pair
        /// repeated in the list produces one notice.
        /// </summary>
        private async Task<List<Notification>> notifyCentralizedOperatorsAsync(
            List<(Document Doc, string OperatorEmail)> releasedOperators)
        {
            var notifications = new List<Notification>();
            foreach (var (doc, operatorEmail) in releasedOperators)
            {
                if (!notifiedCentralizedOperators.Contains((doc.Id, operatorEmail)))
                {
                    var notification = await CreateCentralizedOperatorNotificationAsync(doc, operatorEmail);
                    doc.Notifications.Add(notification);
                    dbContext.Notifications.Add(notification);
                    await createNotificationDocumentsAsync(new List<Notification>() { notification }, doc);
                    business.AddEvent(EventTypes.NotificationSent, doc, operatorEmail);
                    notifications.Add(notification);
                }
            }
            return notifications;
        }

        /// <summary>
        /// Creates one grouped notice per operator across the documents of a DocumentGroup, without
        /// saving. Actionable participants with an operator email are grouped by lowercased email.
        /// Each operator gets one ticket, issued with the current agent's user or application id,
        /// and a notice in the first language found among its participants. Each operated document
        /// is then marked as notified for that operator, linked to the notice, and given an event
        /// citing the group id.
        /// </summary>
        public async Task<List<Notification>> CreateCentralizedOperatorGroupNotificationsAsync(DocumentGroup group, List<Document> documents, Agent creator)
        {
            var notifications = new List<Notification>();
            var participantsByOperator = documents
                .SelectMany(doc => DocumentParticipant.Of(doc)
                    .Where(p => p.IsActionable && !string.IsNullOrWhiteSpace(p.OperatorEmail))
                    .Select(p => (doc, p)))
                .GroupBy(x => x.p.OperatorEmail!.ToLowerInvariant());

            foreach (var operatorGroup in participantsByOperator)
            {
                var operatorEmail = operatorGroup.Key;
                var participants = operatorGroup.ToList();
                var ticket = await flowActionTicketProvider.IssueCentralizedGroupEmailTicketAsync(group.Id, operatorEmail, business.AgentUserIdIfAny(), business.AgentApplicationIdIfAny());
                var operatorLanguage = participants
                    .Select(p => p.p.FlowAction is IUserNotifiable n ? n.GetNotificationLanguage(p.p.RuleUserId) : null)
                    .FirstOrDefault(l => l.HasValue);
                Notification notification;
                using (getNotificationLanguage(operatorLanguage))
                {
                    notification = await notificationRepository.CreateCentralizedOperatorGroupNotificationAsync(group, creator, ticket, participants, operatorEmail, operatorLanguage);
                }

                // Distinct keeps each document once even when the operator handles several of its
                // participants, so links, marks and events are not repeated.
                var operatedDocuments = participants.Select(p => p.doc).Distinct().ToList();
                operatedDocuments.ForEach(doc => notifiedCentralizedOperators.Add((doc.Id, operatorEmail)));
                dbContext.Notifications.Add(notification);
                await createNotificationDocumentsAsync(new List<Notification>() { notification }, operatedDocuments.ConvertAll(d => d.Id));
                operatedDocuments.ForEach(doc => business.AddEvent(EventTypes.NotificationSent, doc, $"{operatorEmail} | document group link: {group.Id}"));
                notifications.Add(notification);
            }

            return notifications;
        }

        /// <summary>
        /// Builds combined notices for one recipient across several documents. A deletion run gives
        /// one deletion notice, and a conclusion run gives one conclusion notice. A pending run
        /// gives pending-action notices when any flow-action entry exists, plus one added-observer
        /// notice when any observer entry exists. Every resulting notification is linked to every
        /// distinct document id in the collection.
        /// </summary>
        private async Task<List<Notification>> createNotificationForMultipleDocumentsAsync(NotificationUserDto notificationUserDto,
            ParticipantNotificationCollectionDto userNotificationsDto, bool concludedDocuments, bool documentDeleted)
        {
            var notifications = new List<Notification>();
            if (documentDeleted)
            {
                notifications.Add(await notificationRepository.CreateMultipleDocumentsDeletedNotificationAsync(notificationUserDto, userNotificationsDto));
            }
            else
            {
                if (!concludedDocuments)
                {
                    if (userNotificationsDto.HasFlowAction)
                    {
                        notifications.AddRange(await notificationRepository.CreatePendingActionNotificationsAsync(notificationUserDto, userNotificationsDto));
                    }
                    if (userNotificationsDto.HasObserver)
                    {
                        notifications.Add(await notificationRepository.CreateMultipleDocumentsAddedObserverNotificationsAsync(notificationUserDto, userNotificationsDto));
                    }
                }
                else
                {
                    notifications.Add(await notificationRepository.CreateMultipleDocumentsConcludedNotificationAsync(notificationUserDto, userNotificationsDto));
                }
            }
            dbContext.Notifications.AddRange(notifications);

            // Ids are deduplicated, so two entries for the same document give one link per
            // notification.
            var documentIdList = userNotificationsDto.Collection.ConvertAll(n => n.Doc.Id).Distinct().ToList();

            await createNotificationDocumentsAsync(notifications, documentIdList);

            return notifications;
        }

        /// <summary>
        /// Fast-signature completion notices are added to the document and the context, but no
        /// NotificationDocument link is created and nothing is saved.
        /// </summary>
        public async Task CreateFastSignatureNotificationsAsync(Document doc, List<NotifiedEmailData> notifiedEmails)
        {
            foreach (var notifiedEmail in notifiedEmails)
            {
                using (getNotificationLanguage(notifiedEmail.NotificationLanguage))
                {
                    var notification = await notificationRepository.CreateFastSignatureCompletedNotificationAsync(doc, notifiedEmail.Email);
                    doc.Notifications.Add(notification);
                    dbContext.Notifications.Add(notification);
                }
            }
        }

        /// <summary>
        /// Derives the delivery channel from the required authentication types. A null list, any
        /// AdvancedCertificate, or neither Email nor Whatsapp gives None; otherwise Email wins over
        /// Whatsapp. Examples: Email with Whatsapp gives Email, Whatsapp alone gives Whatsapp, and
        /// AdvancedCertificate with Email gives None.
        /// </summary>
        public ParticipantRecipientType GetRecipientType(IEnumerable<AuthenticationTypes>? authenticationTypes)
        {
            if (authenticationTypes != null && !authenticationTypes.Contains(AuthenticationTypes.AdvancedCertificate))
            {
                if (authenticationTypes.Contains(AuthenticationTypes.Email))
                {
                    return ParticipantRecipientType.Email;
                }

                if (authenticationTypes.Contains(AuthenticationTypes.Whatsapp))
                {
                    return ParticipantRecipientType.Whatsapp;
                }
            }

            return ParticipantRecipientType.None;
        }

        public ParticipantRecipientType GetRecipientType(Signer signer)
        {
            return GetRecipientType(signer.RequiredAuthenticationToSignElectronically);
        }

        public ParticipantRecipientType GetRecipientType(SignRule signRule)
        {
            return GetRecipientType(signRule.RequiredAuthenticationToSignElectronically);
        }

        private async Task createNotificationTransactionsForRecipientTypeAsync(TransactionService transactionService, Subscription subscription, List<Notification> notifications, Agent agent, RecipientType recipientType)
        {
            // All notifications of one channel are charged together in a single call to the
            // transaction service.
            var notifs = notifications.FindAll(n => n.RecipientType == recipientType);
            if (notifs.Any())
            {
                await transactionService.CreateNotificationsAsync(subscription, notifs, agent, recipientType);
            }
        }

        /// <summary>
        /// Charges are created per channel, SMS first and then WhatsApp. Notifications of any
        /// other recipient type are not charged, and an empty channel creates nothing.
        /// </summary>
        public async Task CreateNotificationTransactionsAsync(TransactionService transactionService, Subscription subscription, List<Notification> notifications, Agent agent)
        {
            await createNotificationTransactionsForRecipientTypeAsync(transactionService, subscription, notifications, agent, RecipientType.Sms);
            await createNotificationTransactionsForRecipientTypeAsync(transactionService, subscription, notifications, agent, RecipientType.Whatsapp);
        }

        public string GetSubjectFromNotificationType(NotificationType type)
        {
            // The resource key is "Subject" followed by the enum name; for example,
            // NotificationType.DocumentExpired reads SubjectDocumentExpired.
            return customLocalizerService.GetOrDefault(CustomLocalizers.Validation, "Subject" + type.ToString());
        }

        /// <summary>
        /// Recipients follow NotifyParticipantsOnAttachmentUpdates. Unlike most document notices,
        /// these are added to the context but not to doc.Notifications, and no NotificationDocument
        /// link is created.
        /// </summary>
        public async Task<List<Notification>> NotifyDocumentAttachmentsAddedAsync(Document doc, Agent agent, List<Attachment> attachments)
        {
            var notificationUsers = getNotificationUsersForActiveParticipantsOrObservers(doc, appGeneralConfig.Value.NotifyParticipantsOnAttachmentUpdates);
            var notifications = new List<Notification>();

            foreach (var notificationUser in notificationUsers)
            {
                using (getNotificationLanguage(notificationUser.NotificationLanguage))
                {
                    var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Validation, "DocumentAttachmentsAdded"), doc.Name);
                    var mail = await signerMailFormatter.FormatDocumentAttachmentsAddedNotificationAsync(subject, doc, agent, notificationUser, attachments);
                    var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc, notificationUser, NotificationType.DocumentAttachmentsAdded, mail.Subject, mail.Content, true);
                    notifications.Add(notification);
                    dbContext.Notifications.Add(notification);
                }
            }

            return notifications;
        }

        /// <summary>
        /// Uses the same recipients and staging as the attachments-added path, for a single deleted
        /// attachment.
        /// </summary>
        public async Task<List<Notification>> NotifyDocumentAttachmentDeletedAsync(Document doc, Agent agent, Attachment attachment)
        {
            var notificationUsers = getNotificationUsersForActiveParticipantsOrObservers(doc, appGeneralConfig.Value.NotifyParticipantsOnAttachmentUpdates);
            var notifications = new List<Notification>();

            foreach (var notificationUser in notificationUsers)
            {
                using (getNotificationLanguage(notificationUser.NotificationLanguage))
                {
                    var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Validation, "DocumentAttachmentDeleted"), doc.Name);
                    var mail = await signerMailFormatter.FormatDocumentAttachmentDeletedNotificationAsync(subject, doc, agent, notificationUser, attachment);
                    var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc, notificationUser, NotificationType.DocumentAttachmentDeleted, mail.Subject, mail.Content, true);
                    notifications.Add(notification);
                    dbContext.Notifications.Add(notification);
                }
            }

            return notifications;
        }

        public async Task<Notification> NotifyReportAvailableAsync(User user, string location, Guid? subscriptionId = default)
        {
            // Report notices use the user's own language and are added to the context but returned
            // unsaved.
            using (getNotificationLanguage(user.NotificationLanguage))
            {
                var not = await notificationRepository.CreateReportAvailableAsync(user, location, subscriptionId);
                dbContext.Notifications.Add(not);
                return not;
            }
        }

        public async Task<Notification> NotifyReportErrorAsync(User user, Guid? subscriptionId = default)
        {
            using (getNotificationLanguage(user.NotificationLanguage))
            {
                var not = await notificationRepository.CreateReportErrorAsync(user, subscriptionId);
                dbContext.Notifications.Add(not);
                return not;
            }
        }

        /// <summary>
        /// Builds a mail attachment with a UTF-8 encoded name, and sets the same name on the
        /// content type and, when present, on the content disposition.
        /// </summary>
        public System.Net.Mail.Attachment CreateAttachment(Stream stream, string name, string mimeType)
        {
            var a = new System.Net.Mail.Attachment(stream, name, mimeType) { NameEncoding = System.Text.Encoding.UTF8 };

            a.ContentType.Name = name;
            if (a.ContentDisposition is not null)
            {
                a.ContentDisposition.FileName = name;
            }

            return a;
        }

        /// <summary>
        /// The code is rendered in the flow action's language, or in the given rule user's language
        /// for rules. An action that is not IUserNotifiable throws NotSupportedException.
        /// </summary>
        public async Task<Notification> CreateElectronicSignatureAuthenticationCodeNotificationAsync(ElectronicSignatureAuthenticationCode code, Document document, FlowAction flowAction, Guid? signRuleUserId = null)
        {
            if (flowAction is IUserNotifiable notifiable)
            {
                using (getNotificationLanguage(notifiable, signRuleUserId))
                {
                    return await notificationRepository.CreateElectronicSignatureAuthenticationCodeNotificationAsync(code, document);
                }
            }
            throw new NotSupportedException($"FlowAction of type {flowAction.GetType()} does not implement IUserNotifiable.");
        }

        public async Task<List<Notification>> CreatePendingSignatureNotificationsAsync(Document doc, Guid actionId, NotificationUserDto user, ParticipantRecipientType recipientType,
            Guid? signRuleUserId = null, DateTimeOffset? date = null, string? forcePhone = null, NotificationLanguage? notificationLanguage = null)
        {
            // An optional language is applied before delegating to the repository; a null language
            // is passed through to the culture lookup unchanged.
            using var languageContext = getNotificationLanguage(notificationLanguage);
            return await notificationRepository.CreatePendingSignatureNotificationsAsync(doc, actionId, user, recipientType, signRuleUserId, date, forcePhone);
        }

        /// <summary>
        /// Collects the participants operated by this email and marks the document/lowercased-email
        /// pair as notified before building the notice, using the first participant language found.
        /// A caller that checks the set first, as notifyCentralizedOperatorsAsync does, therefore
        /// gets at most one notice per pair.
        /// </summary>
        public async Task<Notification> CreateCentralizedOperatorNotificationAsync(Document doc, string operatorEmail)
        {
            var participants = DocumentParticipant.Of(doc).Where(p => p.IsOperatedBy(operatorEmail)).ToList();
            notifiedCentralizedOperators.Add((doc.Id, operatorEmail.ToLowerInvariant()));
            var opLang = participants
                .Select(p => p.FlowAction is IUserNotifiable n ? n.GetNotificationLanguage(p.RuleUserId) : null)
                .FirstOrDefault(l => l.HasValue);
            using var _ = getNotificationLanguage(opLang);
            return await notificationRepository.CreateCentralizedOperatorNotificationAsync(doc, operatorEmail, participants, opLang);
        }

        public async Task<List<Notification>> CreatePendingApprovalNotificationsAsync(Document doc, NotificationUserDto user, Guid approverId,
            DateTimeOffset? date = null, Guid? approverRuleUserId = null, NotificationLanguage? notificationLanguage = null)
        {
            using var languageContext = getNotificationLanguage(notificationLanguage);
            return await notificationRepository.CreatePendingApprovalNotificationsAsync(doc, user, approverId, date, approverRuleUserId);
        }

        public Task<List<Notification>> CreateDocumentConcludedNotificationsAsync(Document document, NotificationUserDto notificationUser)
        {
            using (getNotificationLanguage(notificationUser.NotificationLanguage))
                return notificationRepository.CreateDocumentConcludedNotificationsAsync(document, notificationUser.EmailAddress, notificationUser.UserId, socialNameFormatter.GetDisplayName(notificationUser));
        }

        /// <summary>
        /// Merges two sources of one user's notifications on a document: notices linked through
        /// NotificationDocument rows, and notices on doc.Notifications for the user id, restricted
        /// to the email when one is given. Linked models come first, so DistinctBy keeps the linked
        /// version when an id repeats. A null or empty email matches any recipient of that user.
        /// </summary>
        public async Task<List<Api.Notifications.NotificationModel>> GetMergedDocumentUserNotificationsAsync(Document doc, Guid userId, string emailAddress)
        {
            var notificationDocuments = await notificationDocumentRepository.SelectByDocumentIdAndUserIdAsync(doc.Id, userId, emailAddress);
            var notificationDocumentModelList = notificationDocuments.Select(notification => modelConverter.ToModel(notification.Notification, GetSubjectFromNotificationType(notification.Notification.Type))).ToList();
            // The email comparison here is exact and case-sensitive.
            var notifications = doc.Notifications.Where(notification => notification.UserId == userId && (string.IsNullOrEmpty(emailAddress) || notification.Recipient == emailAddress));
            var notificationModelList = notifications.Select(notification => modelConverter.ToModel(notification, GetSubjectFromNotificationType(notification.Type))).ToList();
            return notificationDocumentModelList.Concat(notificationModelList).DistinctBy(model => model.Id).ToList();
        }

        private IDisposable getNotificationLanguage(IUserNotifiable notifiable, Guid? ruleUserId = null)
            => getNotificationLanguage(notifiable.GetNotificationLanguage(ruleUserId));

        /// <summary>
        /// Turns the language enum into a lowercase culture name and opens a culture context.
        /// Callers wrap each recipient's formatting and repository calls in using, so the context
        /// ends before the next recipient.
        /// </summary>
        private IDisposable getNotificationLanguage(NotificationLanguage? preferredLanguage)
            => generalConfig.Value.GetCultureInfo(preferredLanguage?.ToString().ToLowerInvariant()).CreateContext(null);

        /// <summary>
        /// Creates one NotificationDocument per notification for a single document and adds them to
        /// the context without saving.
        /// </summary>
        private async Task createNotificationDocumentsAsync(List<Notification> notifications, Document doc)
        {
            var notificationDocuments = notifications.Select(notification =>
                notificationDocumentRepository.Create(notification, doc)).ToList();

            await dbContext.NotificationDocuments.AddRangeAsync(notificationDocuments);
        }

        /// <summary>
        /// Links every notification to every document id; for example, 2 notifications and 3 ids
        /// give 6 rows. The rows are added to the context without saving.
        /// </summary>
        private async Task createNotificationDocumentsAsync(List<Notification> notifications, List<Guid> documentIds)
        {
            var notificationDocuments = notifications.SelectMany(notification =>
                documentIds.Select(id => notificationDocumentRepository.Create(notification.Id, id))).ToList();

            await dbContext.NotificationDocuments.AddRangeAsync(notificationDocuments);
        }

        private void createNotificationDocuments(Notification notification, Document document)
        {
            var notificationDocument = notificationDocumentRepository.Create(notification, document);
            dbContext.NotificationDocuments.Add(notificationDocument);
        }
    }
}
