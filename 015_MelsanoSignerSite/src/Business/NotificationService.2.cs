#nullable disable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Hangfire;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Notifications;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Contracts;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Configuration;
using Document = Melsano.Signer.Site.Entities.Document;
using FlowAction = Melsano.Signer.Site.Entities.FlowAction;
using User = Melsano.Signer.Site.Entities.User;
using Attachment = System.Net.Mail.Attachment;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// Holds no mutable state of its own; every field is an injected service, so all work happens on
/// the entities passed in and on the shared dbContext, whose tracked changes persist only when some
/// method or caller runs SaveChangesAsync.
/// </summary>
public class NotificationService
{
    private readonly BusinessService business;
    /// <summary>
    /// Shared unit of work: notifications, NotificationDocument links and reminder changes added
    /// through it stay pending until SaveChangesAsync, which some methods call themselves and
    /// others leave to the caller.
    /// </summary>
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
    private readonly ReminderService reminderService;
    private readonly InvoiceRepository invoiceRepository;
    /// <summary>
    /// Receives notifications to deliver, either immediately through Enqueue or later through
    /// Schedule with an INotifyJob expression; the methods here call it only after the matching
    /// SaveChangesAsync.
    /// </summary>
    private readonly IJobScheduler jobScheduler;
    private readonly ITimeService timeService;
    private readonly IOptions<WhatsappConfig> whatsappConfig;
    private readonly NotificationDocumentRepository notificationDocumentRepository;
    private readonly ModelConverter modelConverter;

    /// <summary>
    /// Localization keys, not literal subjects: NotifyObserversCompletedActionAsync looks them up
    /// in the BusinessMessages resources and formats the text with the document name as argument
    /// {0}.
    /// </summary>
    public const string DocumentSignedSubjectResource = "DocumentSigned";
    public const string DocumentApprovedSubjectResource = "DocumentApproved";

    public NotificationService(BusinessService business, AppDbContext dbContext, ExceptionBuilder exception,
        DocumentRepository documentRepository, NotificationRepository notificationRepository,
        MailFormatter mailFormatter, BillingService billingService, BlobStorage blobStorage, 
        CustomLocalizerService customLocalizerService, IOptions<GeneralConfig> generalConfig,
        IOptions<AppGeneralConfig> appGeneralConfig, IObserverTicketProvider observerTicketProvider,
        IAuthorizationService authService, ILogger<NotificationService> logger,
        SignerMailFormatter signerMailFormatter, ReminderService reminderService,
        InvoiceRepository invoiceRepository, IJobScheduler jobScheduler, ITimeService timeService,
        IOptions<WhatsappConfig> whatsappConfig, NotificationDocumentRepository notificationDocumentRepository,
        ModelConverter modelConverter)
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
        this.reminderService = reminderService;
        this.invoiceRepository = invoiceRepository;
        this.jobScheduler = jobScheduler;
        this.timeService = timeService;
        this.whatsappConfig = whatsappConfig;
        this.notificationDocumentRepository = notificationDocumentRepository;
        this.modelConverter = modelConverter;
    }

    /// <summary>
    /// Handles a reminder asked for by a client. It loads the document, finds the requested flow
    /// action, and rejects it unless the action is Pending. A WhatsApp request first passes extra
    /// validation that can supply a phone override and narrow a sign rule to one member. The
    /// notifications are created, saved, and then enqueued for immediate delivery.
    /// </summary>
    public async Task CreateFlowActionReminderAsync(TransactionService transactionService, CreateFlowActionReminderRequest request)
    {
        var doc = await documentRepository.SelectByIdAsync(request.DocumentId.Value);
        // The flow action is searched only among the loaded document's own actions, so an id that
        // belongs to another document also ends in FlowActionNotFound.
        var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == request.FlowActionId);
        if (flowAction == null)
            throw exception.Api(ErrorCodes.FlowActionNotFound);
        // Only actions still waiting on their participant get reminders; actions in any other
        // status, such as Open or Completed, fail with FlowActionNotPending.
        if (flowAction.Status != ActionStatus.Pending)
            throw exception.Api(ErrorCodes.FlowActionNotPending);
        var sendViaWhatsappLink = false;
        string forcePhone = null;
        Guid? signRuleUserId = null;
        // Only the WhatsApp request subtype carries a phone number and a sign rule member id.
        // Plain requests keep forcePhone and signRuleUserId null, which lets the shared helper
        // pick the channel from each participant's authentication settings.
        if (request is CreateFlowActionWhatsappReminderRequest whatsappRequest)
        {
            forcePhone = await validateWhatsappReminderAndGetForcePhoneAsync(flowAction, whatsappRequest);
            signRuleUserId = whatsappRequest.SignRuleUserId;
            sendViaWhatsappLink = true;
        }
        var notifications = await createFlowActionReminderAsync(transactionService, doc, flowAction, forceWhatsapp: sendViaWhatsappLink, forcePhone: forcePhone, signRuleUserId: signRuleUserId);
        // Saving comes before enqueueing, so every queued job refers to a notification row that
        // already exists when delivery starts.
        await dbContext.SaveChangesAsync();
        foreach (var notification in notifications)
        {
            // Item1 is the Notification; the Guid? in Item2 is added as null for every entry by
            // createFlowActionReminderAsync, so only the notification goes to the scheduler.
            jobScheduler.Enqueue(notification.Item1);
        }
    }

    /// <summary>
    /// Checks a WhatsApp link reminder in a fixed order: the feature switch, the action type, the
    /// target member, the phone, collected model errors, and then the minimum wait since the last
    /// WhatsApp notification. It returns the phone from the request only when neither the user nor
    /// the flow action has a phone; otherwise it returns null.
    /// </summary>
    private async Task<string> validateWhatsappReminderAndGetForcePhoneAsync(FlowAction flowAction, CreateFlowActionWhatsappReminderRequest request)
    {
        if (!whatsappConfig.Value.EnableSendingRemindersViaLinkSharingOption)
            throw exception.Api(ErrorCodes.RemindersViaLinkSharingOptionIsDisabled);
        User target;
        string flowActionPhone;
        // For a plain signer, the target user and the phone stored on the action come straight
        // from the signer entity.
        if (flowAction is Entities.Signer signer)
        {
            target = signer.User;
            flowActionPhone = signer.Phone;
        }
        else if (flowAction is Approver || flowAction is ApproverRule)
        {
            throw exception.Api(ErrorCodes.RemindersViaLinkSharingOptionIsUnavailableForTheSelectedActionType);
        }
        else if (flowAction is SignRule signRule)
        {
            // A sign rule has several members, so the member must be named by SignRuleUserId. A
            // missing or unknown id is reported as FlowActionNotFound, the same code used for an
            // unknown action.
            var sru = signRule.SignRuleUsers.FirstOrDefault(sru => sru.Id == request.SignRuleUserId);
            if (sru == null)
                throw exception.Api(ErrorCodes.FlowActionNotFound);
            target = sru.User;
            flowActionPhone = sru.Phone;
        }
        else
        {
            throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
        }
        
        var forcePhone = default(string);
        // A phone is asked for only when both the user record and the flow action lack one. With
        // both empty, an empty request phone adds "required", an invalid one adds "is invalid",
        // and a valid one becomes the override. If either stored phone exists, the request phone
        // is ignored and null is returned.
        if (string.IsNullOrEmpty(target.Phone) && string.IsNullOrEmpty(flowActionPhone))
        {
            if (string.IsNullOrEmpty(request.PhoneNumber))
            {
                business.AddModelError(nameof(request.PhoneNumber), "Phone number is required");
            }
            else if (!ValidationsUtil.IsValidPhone(request.PhoneNumber))
            {
                business.AddModelError(nameof(request.PhoneNumber), $"{request.PhoneNumber} is invalid");
            }
            else
            {
                forcePhone = request.PhoneNumber;
            }
        }
        
        // Any model error added above is checked here, before the database is queried for the last
        // reminder.
        business.EnsureValidModel();
        
        // Finds the newest WhatsApp notification for this document and target user and reads only
        // its creation time. Email and SMS notifications do not count toward the wait.
        var lastReminder = await dbContext.Notifications.Where(n =>
            n.DocumentId == flowAction.DocumentId &&
            n.UserId == target.Id &&
            n.RecipientType == RecipientType.Whatsapp)
            .OrderByDescending(n => n.CreationDateUtc)
            .Select(n => new { n.CreationDateUtc })
            .FirstOrDefaultAsync();
        // The wait is inclusive. With a minimum of 300 seconds and a last reminder at 10:00:00, a
        // request at 10:05:00 still fails because 10:05:00 >= 10:05:00, while one at 10:05:01
        // passes. With no earlier WhatsApp notification there is no wait.
        if (lastReminder != null && lastReminder.CreationDateUtc.AddSeconds(whatsappConfig.Value.MinimumWaitTimeBetweenRemindersInSeconds) >= timeService.GetUtcNow())
        {
            throw exception.Api(ErrorCodes.WaitBeforNotifyWhatsappAgain);
        }
        
        return forcePhone;
    }

    /// <summary>
    /// Runs a stored recurring Reminder. If the action is no longer pending or the document is
    /// deleted, the reminder row is removed and saved, which ends the recurrence. Otherwise it
    /// picks a send time that is not in the past, creates the notifications, moves the reminder
    /// forward, saves, and schedules one delivery job per notification.
    /// </summary>
    public async Task CreateFlowActionReminderAsync(TransactionService transactionService, Reminder reminder)
    {
        var flowAction = reminder.FlowAction;
        var doc = await documentRepository.SelectByIdAsync(flowAction.DocumentId, true);
        if (flowAction.Status != ActionStatus.Pending || doc.IsDeleted)
        {
            logger.LogInformation($"Reminder {reminder.Id} has flow action {flowAction.Id} that is not pending (flowaction status {flowAction.Status}) or document is deleted ({doc.IsDeleted})");
            dbContext.Reminders.Remove(reminder);
            await dbContext.SaveChangesAsync();
            return;
        }
        
        // A past NextNotificationDate keeps its time of day but is moved to today, or tomorrow if
        // that time has already passed. For example, a date of yesterday 09:30 with now at 14:00
        // becomes today 09:30, which is earlier than now, so tomorrow 09:30 is used; at 08:00 it
        // stays today 09:30. The current offset replaces the stored one.
        var currentDate = DateTimeOffset.Now;
        var scheduleDate = reminder.NextNotificationDate;
        if (scheduleDate < currentDate)
        {
            scheduleDate = new DateTimeOffset(currentDate.Year, currentDate.Month, currentDate.Day, scheduleDate.Hour, scheduleDate.Minute, scheduleDate.Second, currentDate.Offset);
            if (scheduleDate < currentDate)
                scheduleDate = scheduleDate.AddDays(1);
        }
        
        // The computed date goes into the notifications as well, so their stored date matches the
        // moment the job is scheduled for.
        var notifications = await createFlowActionReminderAsync(transactionService, doc, reminder.FlowAction, scheduleDate);
        await reminderService.UpdateReminderAsync(reminder, doc.SubscriptionId, scheduleDate);
        await dbContext.SaveChangesAsync();
        foreach (var notification in notifications)
        {
            // Each job is scheduled for scheduleDate and gets the notification id plus this flow
            // action's id. Item2 is always null from the helper. JobCancellationToken.Null is the
            // Hangfire placeholder that the job runtime replaces with a real token.
            jobScheduler.Schedule<INotifyJob>(j => j.RunForPendingFlowActionAsync(notification.Item1.Id, flowAction.Id, notification.Item2, JobCancellationToken.Null, null), scheduleDate);
        }
    }
    
    /// <summary>
    /// Shared by both reminder entry points. Each case creates notifications inside the recipient's
    /// language context, and for rule actions only members that are still pending get them.
    /// Afterwards all notifications are added to dbContext, linked to the document, and charged as
    /// SMS or WhatsApp transactions through the caller's TransactionService. It does not save; both
    /// callers save after it returns.
    /// </summary>
    private async Task<List<(Notification, Guid?)>> createFlowActionReminderAsync(TransactionService transactionService, Document doc, FlowAction flowAction, DateTimeOffset? date = null, bool forceWhatsapp = false, string forcePhone = null, Guid? signRuleUserId = null)
    {
        var notifications = new List<(Notification, Guid?)>();
        switch (flowAction)
        {
            case Entities.Signer signer:
                // The using block switches culture to the signer's notification language while the
                // repository builds the text, and restores it when the block ends.
                using (getNotificationLanguage(signer))
                {
                    var notificationUser = new NotificationUserDto(signer);
                    // A WhatsApp link reminder overrides the channel. Otherwise the channel
                    // follows the signer's required authentication; for example, SMS-token-only
                    // signing gives an SMS reminder.
                    var ruleRecipientType = forceWhatsapp ? ParticipantRecipientType.Whatsapp : GetRecipientType(signer);
                    var notificationList = await notificationRepository.CreatePendingSignatureNotificationsAsync(doc, flowAction.Id,
                        notificationUser, ruleRecipientType, date: date, forcePhone: forcePhone);
                    notificationList.ForEach(n => notifications.Add((n, null)));
                }
                break;
            case Approver approver:
                using (getNotificationLanguage(approver))
                {
                    var notificationUser = new NotificationUserDto(approver);
                    var notificationList = await notificationRepository.CreatePendingApprovalNotificationsAsync(doc, notificationUser, approver.Id, date);
                    notificationList.ForEach(n => notifications.Add((n, null)));
                }
                break;
            case SignRule signRule:
                var signRecipientType = forceWhatsapp ? ParticipantRecipientType.Whatsapp : GetRecipientType(signRule);
                // Only sign rule members with neither a signature date nor a refusal date are
                // reminded; members who have already signed or refused are skipped.
                var pendingSignerRuleUsers = signRule.SignRuleUsers.Where(sru => !sru.SignatureDate.HasValue && !sru.RefusalDate.HasValue);
                foreach (var serUser in pendingSignerRuleUsers)
                {
                    using (getNotificationLanguage(signRule, serUser.SignRuleId))
                    {
                        // When a WhatsApp request names one member, every other pending member is
                        // skipped, so exactly that member is reminded.
                        if (signRuleUserId.HasValue && serUser.Id != signRuleUserId)
                            continue;
                        var notificationUser = new NotificationUserDto(serUser);
                        var notificationList = await notificationRepository.CreatePendingSignatureNotificationsAsync(doc, flowAction.Id,
                            notificationUser, signRecipientType, serUser.Id, date: date, forcePhone: forcePhone);
                        notificationList.ForEach(n => notifications.Add((n, null)));
                    }
                }
                break;
            case ApproverRule approverRule:
                // Approver rule members who already approved or refused are skipped, so each
                // remaining member gets its own notification under its own language.
                var pendingApproverRuleUsers = approverRule.ApproverRuleUsers.Where(aru => !aru.IsApproved && !aru.IsRefused);
                foreach (var approverUser in pendingApproverRuleUsers)
                {
                    using (getNotificationLanguage(approverRule, approverUser.ApproverRuleId))
                    {
                        var notificationUser = new NotificationUserDto(approverUser);
                        var notificationList = await notificationRepository.CreatePendingApprovalNotificationsAsync(doc, notificationUser, approverRule.Id, date, approverUser.Id);
                        notificationList.ForEach(n => notifications.Add((n, null)));
                    }
                }
                break;
            default:
                throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
        }
        // The tuples are reduced to plain notifications so they can be tracked, linked to the
        // document, and billed in one pass.
        var notificationListOnly = notifications.ConvertAll(n => n.Item1);
        await dbContext.Notifications.AddRangeAsync(notificationListOnly);
        await createNotificationDocumentsAsync(notificationListOnly, doc);
        // Transactions are created only for SMS and WhatsApp notifications; email reminders
        // produce no transaction rows.
        await CreateNotificationTransactionsAsync(transactionService, doc.Subscription, notificationListOnly, business.CurrentAgent);
        return notifications;
    }

    /// <summary>
    /// Sends reminders for many documents at once. Permission is checked on each document. Every
    /// pending action adds an entry under its recipient in one dictionary that spans all documents,
    /// so a person waiting on several documents can get one grouped notification. One result per
    /// document reports success or the absence of pending actions.
    /// </summary>
    public async Task<List<BatchItemResultModel>> CreateFlowActionBatchRemindersAsync(List<Document> docs, ClaimsPrincipal user)
    {
        var notificationsDict = new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>();
        var results = new List<BatchItemResultModel>();
        
        foreach (var doc in docs)
        {
            // The Signer_Notify permission is checked for each document before any of its actions
            // are collected.
            await authService.RequirePermissionAsync(user, doc, Api.Permissions.Signer_Notify);
            
            // Only actions whose own status is Pending are collected; open or finished actions of
            // the same document are ignored.
            var pendingActions = doc.FlowActions.FindAll(fa => fa.Status == ActionStatus.Pending);
            
            foreach (var flowAction in pendingActions)
            {
                switch (flowAction)
                {
                    case Entities.Signer signer:
                    {
                        var notificationUser = new NotificationUserDto(signer);
                        var notificationUserDto = new ParticipantNotificationDto
                        {
                            Doc = doc,
                            Type = ParticipantNotificationType.FlowActionSigner,
                            FlowActionId = flowAction.Id,
                        };
                        addBatchFlowActionNotificationUserDict(notificationsDict, notificationUser, notificationUserDto);
                        break;
                    }
                    case Approver approver:
                    {
                        var notificationUser = new NotificationUserDto(approver);
                        var notificationUserDto = new ParticipantNotificationDto
                        {
                            Doc = doc,
                            Type = ParticipantNotificationType.FlowActionApprover,
                            FlowActionId = flowAction.Id,
                        };
                        addBatchFlowActionNotificationUserDict(notificationsDict, notificationUser, notificationUserDto);
                        break;
                    }
                    case SignRule signRule:
                    {
                        // Every member of a pending sign rule is added here, with RuleUserId set
                        // so the notification can target that member. No per-member signature or
                        // refusal check is made in this method.
                        foreach (var signRuleUser in signRule.SignRuleUsers)
                        {
                            var notificationUser = new NotificationUserDto(signRuleUser);
                            var notificationUserDto = new ParticipantNotificationDto
                            {
                                Doc = doc,
                                Type = ParticipantNotificationType.FlowActionSigner,
                                FlowActionId = flowAction.Id,
                                RuleUserId = signRuleUser.Id,
                            };
                            addBatchFlowActionNotificationUserDict(notificationsDict, notificationUser, notificationUserDto);
                        }
                        break;
                    }
                    case ApproverRule approverRule:
                    {
                        foreach (var aru in approverRule.ApproverRuleUsers)
                        {
                            var notificationUser = new NotificationUserDto(aru);
                            var notificationUserDto = new ParticipantNotificationDto
                            {
                                Doc = doc,
                                Type = ParticipantNotificationType.FlowActionApprover,
                                FlowActionId = flowAction.Id,
                                RuleUserId = aru.Id,
                            };
                            addBatchFlowActionNotificationUserDict(notificationsDict, notificationUser, notificationUserDto);
                        }
                        break;
                    }
                    default:
                        throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
                }
            }
            
            // A document without pending actions is not an error for the whole batch. It gets a
            // failed item with the localized DocumentHasNoPendingFlowAction message, and the loop
            // goes on with the next document.
            var result = pendingActions.Count > 0 ?
                new BatchItemResultModel() { Id = doc.Id, Success = true } :
                new BatchItemResultModel() { Id = doc.Id, Success = false, ErrorMessage = customLocalizerService.GetOrDefault(CustomLocalizers.BusinessMessages, "DocumentHasNoPendingFlowAction") };
            results.Add(result);
        }
        
        // Default flags create pending-action notifications, not conclusion or deletion ones.
        // Saving comes before enqueueing so every job finds its row.
        var notifications = await CreateNotificationsAsync(notificationsDict);
        await dbContext.SaveChangesAsync();
        foreach (var notification in notifications)
        {
            jobScheduler.Enqueue(notification);
        }
        return results;
    }

    /// <summary>
    /// Notifies newly added observers. With one document, each observer gets its own notifications,
    /// attached to the document and the context. With several documents, observers are grouped by
    /// user and email so each person gets one multi-document notification; these are only added to
    /// the context. An empty list returns an empty result. Nothing is saved or enqueued here.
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
                    var notificationList = await notificationRepository.CreateAddedObserverNotificationsAsync(observer);
                    doc.Notifications.AddRange(notificationList);
                    dbContext.Notifications.AddRange(notificationList);
                    notifications.AddRange(notificationList);
                }
            }
        }
        else if (docs.Count > 1)
        {
            var observers = docs.SelectMany(d => d.Observers).ToList();
            // The group key joins the user id with the lowercased, trimmed email. For example, the
            // same user observing three documents with the email written in different capitals
            // forms one group and gets one notification listing all three observer entries.
            var observersGroup = observers.GroupBy(o => o.UserId.ToString() + new NotificationUserDto(o).EmailAddress.ToLowerInvariant().Trim());
            foreach (var group in observersGroup)
            {
                // The first observer of each group supplies the language for the whole grouped
                // notification.
                var observer = group.First();
                using (getNotificationLanguage(observer))
                {
                    var notification = await notificationRepository.CreateMultipleDocumentsAddedObserverNotificationsAsync(group.ToList());
                    notifications.Add(notification);
                }
            }
            dbContext.AddRange(notifications);
        }

        return notifications;
    }

    /// <summary>
    /// Tells each observer that a participant signed or approved. The flow action type chooses the
    /// subject key, the formatter and the acting user. For a plain signer or approver, the acting
    /// user comes from the action itself. For rule actions, which have several members, the user
    /// passed in is used. Notifications are added to the document, the context and the document
    /// links without saving.
    /// </summary>
    public async Task NotifyObserversCompletedActionAsync(Document doc, FlowAction flowAction, User user)
    {
        foreach (var observer in doc.Observers)
        {
            using (getNotificationLanguage(observer))
            {
                var observerName = observer.User.Name;
                User target;
                string subject;
                bool wasApproval = false;
                switch (flowAction)
                {
                    case Entities.Signer signedAs:
                        target = signedAs.User;
                        subject = DocumentSignedSubjectResource;
                        break;
                    case Approver approver:
                        target = approver.User;
                        subject = DocumentApprovedSubjectResource;
                        wasApproval = true;
                        break;
                    case SignRule:
                        target = user;
                        subject = DocumentSignedSubjectResource;
                        break;
                    case ApproverRule:
                        target = user;
                        subject = DocumentApprovedSubjectResource;
                        wasApproval = true;
                        break;
                    default:
                        throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
                }
                // The localized subject template takes the document name as its {0} argument, then
                // goes to the formatter together with the observer id and ticket provider.
                var subjectModel = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.BusinessMessages, subject), doc.Name);
                var mailModel = wasApproval ?
                    await signerMailFormatter.FormatApprovalCompletedNotificationAsync(subjectModel, doc, target, observer.Id, observerTicketProvider, observerName) :
                    await signerMailFormatter.FormatSignatureCompletedNotificationAsync(subjectModel, doc, target, observer.Id, observerTicketProvider, observerName);

                var notification = await notificationRepository.CreateDocumentActionObserverNotificationAsync(observer, doc,
                    NotificationType.ApprovalSignAlert, mailModel.Subject, mailModel.Content);

                doc.Notifications.Add(notification);
                dbContext.Notifications.Add(notification);
                createNotificationDocuments(notification, doc);
            }
        }
    }

    /// <summary>
    /// Notifies a refusal. The status check feeds the excludeFlowActions parameter: while the
    /// document is WaitingSignatures, participants from flow actions are included, and in any other
    /// status only observers and the creator remain. The last argument limits flow actions to
    /// Pending or Completed ones.
    /// </summary>
    public async Task NotifyDocumentRefusedAsync(Document doc, Agent rejector, string reason)
    {
        var includeCreatorPrivileges = doc.Status != DocumentStatus.WaitingSignatures;
        var recipients = getNotificationUsersForAllDocumentParticipants(doc, includeCreatorPrivileges, true);
        foreach (var recipient in recipients)
        {
            using (getNotificationLanguage(recipient.NotificationLanguage))
            {
                var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.BusinessMessages, "DocumentRefused"), doc.Name);
                // Observer recipients pass their observer id to the formatter together with the
                // ticket provider; participants without an observer entry pass null.
                var mailModel = await signerMailFormatter.FormatDocumentRefusalNotificationAsync(subject, doc, rejector, reason, recipient.Observer?.Id, observerTicketProvider, recipient.Name);

                var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc,
                    recipient, NotificationType.Document_Refused, mailModel.Subject, mailModel.Content);

                doc.Notifications.Add(notification);
                dbContext.Notifications.Add(notification);
                createNotificationDocuments(notification, doc);
            }
        }
    }

    /// <summary>
    /// Notifies that a new document version was uploaded. The NotifyParticipantsOnAddedVersion
    /// setting decides whether recipients are only observers or also active participants and the
    /// creator. The created notifications are returned and also tracked, but not saved.
    /// </summary>
    public async Task<List<Notification>> NotifyDocumentVersionAddedAsync(Document doc, string oldName, Agent uploader)
    {
        var notifications = new List<Notification>();
        var recipients = getNotificationUsersForActiveParticipantsOrObservers(doc, appGeneralConfig.Value.NotifyParticipantsOnAddedVersion);
        foreach (var notificationUser in recipients)
        {
            using (getNotificationLanguage(notificationUser.NotificationLanguage))
            {
                // Unlike the other subjects here, this key is used unformatted, so it gets no
                // document name argument.
                var subject = customLocalizerService.GetOrDefault(CustomLocalizers.BusinessMessages, "DocumentVersionAdded");
                var mailModel = await signerMailFormatter.FormatDocumentVersionAddedNotificationAsync(subject, doc, oldName, uploader, notificationUser, observerTicketProvider);
                var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc,
                    notificationUser, NotificationType.Document_VersionAdded, mailModel.Subject, mailModel.Content);
                doc.Notifications.Add(notification);
                notifications.Add(notification);
                dbContext.Notifications.Add(notification);
                createNotificationDocuments(notification, doc);
            }
        }
        return notifications;
    }

    public async Task NotifyEditedFlowAsync(Document doc, DocumentEventFlowEditedDetails editedDetails)
    {
        // Only observers are told about flow edits; participants are not notified by this path.
        await notifyObserversEditedFlowAsync(doc, editedDetails);
    }

    private async Task notifyObserversEditedFlowAsync(Document doc, DocumentEventFlowEditedDetails editedDetails)
    {
        foreach (var observer in doc.Observers)
        {
            using (getNotificationLanguage(observer))
            {
                var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.BusinessMessages,
                        "DocumentFlowEdited"), doc.Name);
                // The current agent is passed as the person who edited the flow, and the
                // observer's own name personalizes the mail.
                var formattedMail = await signerMailFormatter.FormatEditedFlowAsync(subject, doc, observer.Id, editedDetails, business.CurrentAgent, observerTicketProvider, observer.User.Name);
                var notification =
                    await notificationRepository.CreateDocumentActionObserverNotificationAsync(observer, doc,
                        NotificationType.DocumentFlowEdited, formattedMail.Subject, formattedMail.Content);
                doc.Notifications.Add(notification);
                dbContext.Notifications.Add(notification);
                createNotificationDocuments(notification, doc);
            }
        }
    }

    public async Task NotifyDocumentInformationUpdatedAsync(Document doc, Agent agent, DocumentEventInformationEditedDetailsJson details)
    {
        // Returns early when none of the four tracked fields changed, so edits to other
        // information send nothing.
        if (!details.HasChangedName && !details.HasChangedDescription && !details.HasChangedTags && !details.HasChangedExpirationDate)
            return;
        // The NotifyParticipantsOnDocumentInformationUpdates setting chooses between observers
        // only and active participants plus observers and creator.
        var participants = getNotificationUsersForActiveParticipantsOrObservers(doc, appGeneralConfig.Value.NotifyParticipantsOnDocumentInformationUpdates);
        foreach (var participant in participants)
        {
            using (getNotificationLanguage(participant.NotificationLanguage))
            {
                var notificationList = await notificationRepository.CreateDocumentInformationUpdatedNotificationsAsync(doc, agent, participant, details);
                doc.Notifications.AddRange(notificationList);
                dbContext.Notifications.AddRange(notificationList);
                await createNotificationDocumentsAsync(notificationList, doc);
            }
        }
    }

    public async Task NotifyAllParticipantsConcludedDocumentAsync(Document doc)
    {
        // No filters are used here, so every flow action participant in any status is notified
        // along with observers and the creator.
        var recipients = getNotificationUsersForAllDocumentParticipants(doc);
        foreach (var recipient in recipients)
        {
            using (getNotificationLanguage(recipient.NotificationLanguage))
            {
                var notificationList = await notificationRepository.CreateDocumentConcludedNotificationsAsync(doc, recipient);
                doc.Notifications.AddRange(notificationList);
                dbContext.Notifications.AddRange(notificationList);
                await createNotificationDocumentsAsync(notificationList, doc);
            }
        }
    }

    /// <summary>
    /// Sends conclusion notices to extra notified emails. Emails are deduplicated
    /// case-insensitively within the list. Any email that already has a DocumentsConcluded
    /// notification on the document is skipped. Because new notifications are added to
    /// doc.Notifications inside the loop, later duplicates are caught by both checks. A null or
    /// empty list does nothing.
    /// </summary>
    public async Task NotifyNotifiedEmailsConcludedDocumentAsync(Document doc, List<NotifiedEmailData> notifiedEmails)
    {
        if (notifiedEmails != null && notifiedEmails.Count > 0)
        {
            var handledEmails = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var notified in notifiedEmails)
            {
                // HashSet.Add returns false for an email already handled in this call, so "Sam@X"
                // and "sam@x" produce one notification.
                if (handledEmails.Add(notified.Email) && !doc.Notifications.Exists(n => n.Type == NotificationType.DocumentsConcluded && n.Recipient.Equals(notified.Email, StringComparison.InvariantCultureIgnoreCase)))
                {
                    using (getNotificationLanguage(notified.NotificationLanguage))
                    {
                        var notificationList = await notificationRepository.CreateDocumentConcludedNotificationsAsync(doc, notified.Email);
                        doc.Notifications.AddRange(notificationList);
                        dbContext.Notifications.AddRange(notificationList);
                        await createNotificationDocumentsAsync(notificationList, doc);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Schedules a welcome email for every distinct user in the flow whose
    /// ShouldReceiveWelcomeMessage flag is set. The HashSet makes a person with several actions get
    /// one job. An unknown action type throws during collection, before any job is scheduled.
    /// </summary>
    public void NotifyUsersThatShouldReceiveWelcomeMessage(Document doc)
    {
        var userIdsToNotify = new HashSet<Guid>();
        doc.FlowActions.ForEach(fa =>
        {
            switch (fa)
            {
                case Entities.Signer signer:
                    if (signer.User.ShouldReceiveWelcomeMessage)
                        userIdsToNotify.Add(signer.UserId);
                    break;
                case Approver approver:
                    if (approver.User.ShouldReceiveWelcomeMessage)
                        userIdsToNotify.Add(approver.UserId);
                    break;
                case SignRule signRule:
                    foreach (var signRuleUser in signRule.SignRuleUsers)
                    {
                        if (signRuleUser.User.ShouldReceiveWelcomeMessage)
                            userIdsToNotify.Add(signRuleUser.UserId);
                    }
                    break;
                case ApproverRule approverRule:
                    userIdsToNotify.UnionWith(approverRule.ApproverRuleUsers.Where(user => user.User.ShouldReceiveWelcomeMessage).Select(user => user.UserId));
                    break;
                default:
                    throw new NotSupportedException($"Unsupported type: {fa.GetType()}");
            }
        });

        // A negative configured interval is clamped to zero, so -5 becomes a zero delay while 10
        // gives a ten-minute delay for every job.
        var delayInMinutes = Math.Max(appGeneralConfig.Value.ParticipantWelcomeMessageIntervalInMinutes, 0);
        foreach (var id in userIdsToNotify)
        {
            // One job per user id; the two nulls and the placeholder token are left for the job to
            // fill in.
            jobScheduler.Schedule<INotifyJob>(j => j.RunSendWelcomeEmailAsync(id, null, null, JobCancellationToken.Null), TimeSpan.FromMinutes(delayInMinutes));
        }
    }

    public async Task NotifyObserversConcludedDocumentAsync(Document doc)
    {
        // Each observer gets conclusion notices in its own language; the repository call takes
        // only the observer entity.
        foreach (var observer in doc.Observers)
        {
            using (getNotificationLanguage(observer))
            {
                var notificationList = await notificationRepository.CreateDocumentConcludedNotificationsAsync(observer);
                doc.Notifications.AddRange(notificationList);
                dbContext.Notifications.AddRange(notificationList);
                await createNotificationDocumentsAsync(notificationList, doc);
            }
        }
    }

    public async Task NotifyDeletedDocumentAsync(Document doc)
    {
        // Every participant in any status, plus observers and creator, is told the document was
        // deleted, each in their own language.
        var participants = getNotificationUsersForAllDocumentParticipants(doc);
        foreach (var participant in participants)
        {
            using (getNotificationLanguage(participant.NotificationLanguage))
            {
                var notification = await notificationRepository.CreateDocumentDeletedNotificationsAsync(doc, participant);
                doc.Notifications.AddRange(notification);
                await dbContext.Notifications.AddRangeAsync(notification);
                await createNotificationDocumentsAsync(notification, doc);
            }
        }
    }
    
    public async Task NotifyCanceledDocumentAsync(Document doc, Agent canceledBy, string reason)
    {
        // Flow action participants are kept but limited to Pending or Completed actions; observers
        // and the creator are added too.
        var recipients = getNotificationUsersForAllDocumentParticipants(doc, false, true);
        foreach (var recipient in recipients)
        {
            using (getNotificationLanguage(recipient.NotificationLanguage))
            {
                var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.BusinessMessages, "DocumentCanceled"), doc.Name);
                var mailModel = await signerMailFormatter.FormatCanceledDocumentAsync(subject, doc, canceledBy, recipient.Observer?.Id, reason, observerTicketProvider, recipient.Name);

                var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc,
                    recipient, NotificationType.DocumentCanceled, mailModel.Subject, mailModel.Content);

                doc.Notifications.Add(notification);
                dbContext.Notifications.Add(notification);
                createNotificationDocuments(notification, doc);
            }
        }
    }
    
    public async Task NotifyExpiredDocumentAsync(Document doc)
    {
        // Uses the same recipient filter as cancellation: pending or completed participants,
        // observers and the creator.
        var recipients = getNotificationUsersForAllDocumentParticipants(doc, false, true);
        foreach (var recipient in recipients)
        {
            using (getNotificationLanguage(recipient.NotificationLanguage))
            {
                var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.BusinessMessages, "DocumentExpired"), doc.Name);
                var mailModel = await signerMailFormatter.FormatExpiredDocumentNotificationAsync(subject, doc, recipient.Observer?.Id, observerTicketProvider, recipient.Name);

                var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc,
                    recipient, NotificationType.DocumentExpired, mailModel.Subject, mailModel.Content);

                doc.Notifications.Add(notification);
                dbContext.Notifications.Add(notification);
                createNotificationDocuments(notification, doc);
            }
        }
    }

    /// <summary>
    /// Collects recipients in a dictionary keyed by email, so one person gets one entry. Later
    /// writes replace earlier ones: a signer whose email also belongs to an observer ends as the
    /// observer DTO, which carries the observer id the formatters use. The creator is added only if
    /// their email is not already present. With filterPendingOrCompletedActions set, actions in
    /// other states, such as Open, are skipped.
    /// </summary>
    private List<NotificationUserObserverDto> getNotificationUsersForAllDocumentParticipants(Document doc, bool excludeFlowActions = false, bool filterPendingOrCompletedActions = false)
    {
        var notificationUsersDict = new Dictionary<string, NotificationUserObserverDto>();

        if (!excludeFlowActions)
        {
            doc.FlowActions.ForEach(fa =>
            {
                // The filter is checked per action, so in a rule action all members follow the
                // rule's own status, not their individual signing state.
                if (!filterPendingOrCompletedActions || fa.Status == ActionStatus.Pending || fa.Status == ActionStatus.Completed)
                {
                    switch (fa)
                    {
                        case Entities.Signer signer:
                            var notificationSigner = new NotificationUserObserverDto(signer);
                            notificationUsersDict[notificationSigner.EmailAddress] = notificationSigner;
                            break;

                        case Approver approver:
                            var notificationApprover = new NotificationUserObserverDto(approver);
                            notificationUsersDict[notificationApprover.EmailAddress] = notificationApprover;
                            break;

                        case SignRule signerRule:
                            foreach (var signerRuleUser in signerRule.SignRuleUsers)
                            {
                                var notificationSignerRuleUser = new NotificationUserObserverDto(signerRuleUser);
                                notificationUsersDict[notificationSignerRuleUser.EmailAddress] = notificationSignerRuleUser;
                            }
                            break;

                        case ApproverRule approvalRule:
                            approvalRule.ApproverRuleUsers.ForEach(approverRuleUser =>
                            {
                                var notificationAproverRuleUser = new NotificationUserObserverDto(approverRuleUser);
                                notificationUsersDict[notificationAproverRuleUser.EmailAddress] = notificationAproverRuleUser;
                            });
                            break;

                        default:
                            // Unknown action types stop the whole collection with a generic
                            // exception that carries the action id.
                            throw new Exception($"Unsupported flowActionType: {fa.Id}");
                    }
                }
            });
        }

        // observers
        doc.Observers.ForEach(o =>
        {
            var notificationObserver = new NotificationUserObserverDto(o);
            notificationUsersDict[notificationObserver.EmailAddress] = notificationObserver;
        });
        // The creator is added only when CreatedBy is a User and has no entry yet, so a creator
        // who is also a participant or observer keeps that entry.
        if (doc.CreatedBy is User u && !notificationUsersDict.ContainsKey(u.EmailAddress))
        {
            notificationUsersDict[u.EmailAddress] = new NotificationUserObserverDto(u);
        }

        return notificationUsersDict.Values.ToList();
    }

    /// <summary>
    /// With includeParticipants false, only observers are returned and the creator is left out.
    /// With true, the full collector runs with the pending-or-completed filter, which also adds
    /// observers and the creator.
    /// </summary>
    private List<NotificationUserObserverDto> getNotificationUsersForActiveParticipantsOrObservers(Document doc, bool includeParticipants)
    {
        if (!includeParticipants)
        {
            return doc.Observers.ConvertAll(o => new NotificationUserObserverDto(o));
        }   
        return getNotificationUsersForAllDocumentParticipants(doc, false, true);
    }

    /// <summary>
    /// Builds invoice emails in the default culture for every email configured on the subscription.
    /// The invoice id is converted to a Guid for tracking. The third formatter argument is true
    /// when the invoice status is not the enum's default value. The notifications are returned
    /// without being added to dbContext or enqueued; the caller handles that.
    /// </summary>
    public async Task<List<Notification>> NotifyInvoiceAsync(Invoice invoice)
    {
        using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
        {
            var recipients = await billingService.GetSubscriptionNotifiedEmailsAsync(invoice.Subscription);
            var attachment = GetInvoiceAttachment(invoice);
            var (subject, content) = mailFormatter.FormatInvoice(invoice, attachment, invoice.Status != default);
            var trackingId = business.IntToGuid(invoice.Id);

            return await notificationRepository.CreateInvoiceNotificationsAsync(trackingId, recipients, subject, content);
        }
    }

    /// <summary>
    /// Sends an access request to the configured address. A missing address throws before the try
    /// block, so that error reaches the caller. Failures while formatting, saving or enqueueing are
    /// logged and reported as false.
    /// </summary>
    public async Task<bool> NotifyAccessRequestAsync(User user)
    {
        var emailTo = appGeneralConfig.Value.AccessRequestEmailAddress;
        if (string.IsNullOrEmpty(appGeneralConfig.Value.AccessRequestEmailAddress))
        {
            throw exception.Api(ErrorCodes.RequestAccessEmailNotSet);
        }

        try
        {
            var mailFormatted = mailFormatter.FormatAccessRequest(user);
            var notification = await notificationRepository.CreateRequestAccessNotificationAsync(emailTo, mailFormatted);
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
    /// Returns attachment metadata only for a bank slip or Pix invoice whose pending gateway
    /// invoice has a stored file id. Other payment methods, a missing gateway invoice or an empty
    /// storage id give null. The Pix QR code is marked as an embedded image with a fixed name,
    /// while the bank slip is a regular attachment with a localized file name.
    /// </summary>
    public NotificationAttachment GetInvoiceAttachment(Invoice invoice)
    {
        var gatewayInvoice = invoiceRepository.GetPendingGatewayInvoice(invoice);
        switch (invoice.SelectedPaymentMethod)
        {
            case PaymentMethodTypes.BankSlip when !string.IsNullOrEmpty(gatewayInvoice?.BankSlipStorageId):
                return new()
                {
                    Folder = BlobStorageFolders.BankSlip,
                    StorageId = gatewayInvoice.BankSlipStorageId,
                    FileName = customLocalizerService.GetOrDefault(CustomLocalizers.Messages, "BankSlipAttachmentFileName"),
                    MimeType = gatewayInvoice.BankSlipMimeType,
                    EmbeddedImage = false
                };
            case PaymentMethodTypes.Pix when !string.IsNullOrEmpty(gatewayInvoice?.PixQrStorageId):
                return new()
                {
                    Folder = BlobStorageFolders.PixQr,
                    StorageId = gatewayInvoice.PixQrStorageId,
                    FileName = "pixqrcode",
                    MimeType = gatewayInvoice.PixQrMimeType,
                    EmbeddedImage = true
                };
        }

        return null;
    }

    /// <summary>
    /// Turns stored attachment metadata into a mail attachment. Null metadata or a missing storage
    /// id, MIME type, file name or folder gives null. The blob stream goes straight into the
    /// attachment, which then owns it, so disposing the attachment also releases the stream.
    /// </summary>
    public async Task<Attachment> ConvertToEmailAttachmentAsync(NotificationAttachment notificationAttachment)
    {
        if (string.IsNullOrEmpty(notificationAttachment?.StorageId)
            || string.IsNullOrEmpty(notificationAttachment?.MimeType)
            || string.IsNullOrEmpty(notificationAttachment?.FileName)
            || notificationAttachment.Folder == null)
        {
            return null;
        }

        var stream = await blobStorage.GetStreamAsync(notificationAttachment.Folder.Value, notificationAttachment.StorageId);
        var attachment = CreateAttachment(stream, notificationAttachment.FileName, notificationAttachment.MimeType);
        // Setting ContentId to the file name lets an HTML body refer to the part by content id,
        // and the Inline flag makes an embedded image show inside the body instead of as a
        // download.
        attachment.ContentId = notificationAttachment.FileName;
        attachment.ContentDisposition.Inline = notificationAttachment.EmbeddedImage;
        return attachment;
    }

    /// <summary>
    /// Failed-charge notices are created in the default culture, saved, and then enqueued, so
    /// delivery jobs see persisted rows.
    /// </summary>
    public async Task NotifyInvoiceChargeFailedAsync(Invoice invoice)
    {
        using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
        {
            var recipients = await billingService.GetSubscriptionNotifiedEmailsAsync(invoice.Subscription);
            var (subject, content) = mailFormatter.FormatFailedInvoiceCharge(invoice);
            var notifications = await notificationRepository.CreateFailedInvoiceChargedNotificationsAsync(recipients, subject, content);
    
            dbContext.Notifications.AddRange(notifications);
            await dbContext.SaveChangesAsync();
            notifications.ForEach(n => jobScheduler.Enqueue(n));
        }
    }

    /// <summary>
    /// A reminder invoice carries the same optional bank slip or Pix attachment and Guid tracking
    /// id as the first invoice mail. The notices are saved before being enqueued.
    /// </summary>
    public async Task NotifyInvoiceReminderAsync(Invoice invoice)
    {
        using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
        {
            var recipients = await billingService.GetSubscriptionNotifiedEmailsAsync(invoice.Subscription);
            var attachment = GetInvoiceAttachment(invoice);
            var (subject, content) = mailFormatter.FormatReminderInvoice(invoice, attachment);
            var trackingId = business.IntToGuid(invoice.Id);
        
            var notifications = await notificationRepository.CreateReminderInvoiceNotificationsAsync(trackingId, recipients, subject, content);
        
            dbContext.Notifications.AddRange(notifications);
            await dbContext.SaveChangesAsync();
            notifications.ForEach(n => jobScheduler.Enqueue(n));
        }
    }

    /// <summary>
    /// Like NotifyInvoiceAsync, this returns the notifications without tracking or enqueueing them.
    /// </summary>
    public async Task<List<Notification>> NotifyInvoiceChargeSuccessAsync(Invoice invoice)
    {
        using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
        {
            var recipients = await billingService.GetSubscriptionNotifiedEmailsAsync(invoice.Subscription);
            var (subject, content) = mailFormatter.FormatSuccessInvoiceCharge(invoice);
    
            return await notificationRepository.CreateSuccessInvoiceChargedNotificationsAsync(recipients, subject, content);
        }
    }

    public async Task<List<string>> GetReceiptNotifiedEmailsAsync(Receipt receipt)
    {
        return await billingService.GetSubscriptionNotifiedEmailsAsync(receipt.Invoice.Subscription);
    }

    /// <summary>
    /// An explicit recipient list is used as given, even when empty. Only null triggers a lookup of
    /// the subscription's notified emails. Notifications are saved and then enqueued.
    /// </summary>
    public async Task NotifyReceiptIssuedAsync(Receipt receipt, List<string> recipients = null)
    {
        using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
        {
            recipients ??= await billingService.GetSubscriptionNotifiedEmailsAsync(receipt.Invoice.Subscription);
            var (subject, content) = mailFormatter.FormatReceipt(receipt);

            var notifications = await notificationRepository.CreateReceiptNotificationsAsync(receipt.Id, recipients, subject, content);
    
            dbContext.Notifications.AddRange(notifications);
            await dbContext.SaveChangesAsync();
            notifications.ForEach(n => jobScheduler.Enqueue(n));
        }
    }

    /// <summary>
    /// Notifies people about a batch action on many documents in two passes. The first pass sends
    /// simple per-email batch notices to pending participants and observers of documents that are
    /// still running, skipping the acting user. The second pass sends conclusion notices for
    /// concluded documents or deletion notices, grouped per recipient. Each pass saves before
    /// enqueueing. A null request or empty id list does nothing.
    /// </summary>
    public async Task BatchNotificationAsync(BatchNotificationRequest request, User user = null)
    {
        if (request != null && request.DocumentIds != null && request.DocumentIds.Count > 0)
        {
            // Do not notify participants when the document is deleted
            if (request.ActionType == DocumentBatchActionTypes.Deletion && appGeneralConfig.Value.DisableNotifyParticipantsOnDocumentDeleted)
                return;

            // The acting user is the explicit user or the current business user; their id later
            // keeps them out of the first pass.
            var docSigner = user ?? business.UserAgent();
            // userDict keeps one entry per email for the simple batch notice.
            // userDictConcludedDocs gathers each recipient's document entries for conclusion or
            // deletion messages.
            var userDict = new Dictionary<string, NotificationUserDto>();
            var userDictConcludedDocs = new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>();
            var docs = await documentRepository.SelectByIdsAsync(request.DocumentIds);
            var notificationList = new List<Notification>();

            foreach (var doc in docs)
            {
                foreach (var flowAction in doc.FlowActions)
                {
                    switch (flowAction)
                    {
                        case Entities.Signer signer:
                        {
                            var notificationUser = new NotificationUserDto(signer);
                            // The concluded path is used for concluded documents, or for deletions
                            // where the action has left Open. Otherwise pending actions join the
                            // simple notice unless DisablePendingActionNotifications is set. An
                            // Open action on a running document matches neither branch.
                            if (doc.IsConcluded || (request.ActionType == DocumentBatchActionTypes.Deletion && flowAction.Status != ActionStatus.Open))
                            {
                                var notificationUserDto = new ParticipantNotificationDto()
                                {
                                    Doc = doc,
                                    Type = ParticipantNotificationType.FlowActionSigner,
                                    FlowActionId = flowAction.Id
                                };
                                addBatchFlowActionNotificationUserDict(userDictConcludedDocs, notificationUser, notificationUserDto);
                            }
                            else if (!request.DisablePendingActionNotifications && signer.Status == ActionStatus.Pending)
                            {
                                addBatchNotificationUserDict(userDict, notificationUser);
                            }
                            break;
                        }
                        case Approver approver:
                        {
                            var notificationUser = new NotificationUserDto(approver);
                            if (doc.IsConcluded || (request.ActionType == DocumentBatchActionTypes.Deletion && flowAction.Status != ActionStatus.Open))
                            {
                                var notificationUserDto = new ParticipantNotificationDto()
                                {
                                    Doc = doc,
                                    Type = ParticipantNotificationType.FlowActionApprover,
                                    FlowActionId = flowAction.Id
                                };

                                addBatchFlowActionNotificationUserDict(userDictConcludedDocs, notificationUser, notificationUserDto);
                            }
                            else if (!request.DisablePendingActionNotifications && approver.Status == ActionStatus.Pending)
                            {
                                addBatchNotificationUserDict(userDict, notificationUser);
                            }
                            break;
                        }
                        case SignRule signRule:
                        {
                            foreach (var signRuleUser in signRule.SignRuleUsers)
                            {
                                var notificationUser = new NotificationUserDto(signRuleUser);
                                if (doc.IsConcluded || (request.ActionType == DocumentBatchActionTypes.Deletion && flowAction.Status != ActionStatus.Open))
                                {
                                    var notificationUserDto = new ParticipantNotificationDto()
                                    {
                                        Doc = doc,
                                        Type = ParticipantNotificationType.FlowActionSigner,
                                        FlowActionId = flowAction.Id,
                                        RuleUserId = signRuleUser.Id
                                    };

                                    addBatchFlowActionNotificationUserDict(userDictConcludedDocs, notificationUser, notificationUserDto);
                                }
                                else if (!request.DisablePendingActionNotifications && signRule.Status == ActionStatus.Pending)
                                {
                                    // Within a pending sign rule, only members with neither a
                                    // signature nor a refusal get the simple notice.
                                    if (!signRuleUser.SignatureDate.HasValue)
                                    {
                                        if (!signRuleUser.RefusalDate.HasValue)
                                        {
                                            addBatchNotificationUserDict(userDict, notificationUser);
                                        }
                                    }
                                }
                            }
                            break;
                        }
                        case ApproverRule approverRule:
                        {
                            foreach (var aru in approverRule.ApproverRuleUsers)
                            {
                                var notificationUser = new NotificationUserDto(aru);
                                if (doc.IsConcluded || (request.ActionType == DocumentBatchActionTypes.Deletion && flowAction.Status != ActionStatus.Open))
                                {
                                    var notificationUserDto = new ParticipantNotificationDto()
                                    {
                                        Doc = doc,
                                        Type = ParticipantNotificationType.FlowActionApprover,
                                        FlowActionId = flowAction.Id,
                                        RuleUserId = aru.Id
                                    };

                                    addBatchFlowActionNotificationUserDict(userDictConcludedDocs, notificationUser, notificationUserDto);
                                }
                                else if (!request.DisablePendingActionNotifications && approverRule.Status == ActionStatus.Pending && !aru.IsApproved && !aru.IsRefused)
                                {
                                    addBatchNotificationUserDict(userDict, notificationUser);
                                }
                            }
                            break;
                        }
                    }
                }

                foreach (var observer in doc.Observers)
                {
                    var notificationUser = new NotificationUserDto(observer);
                    // On concluded documents or any deletion, observers go to the grouped pass.
                    // Otherwise they always get the simple notice, whatever
                    // DisablePendingActionNotifications says.
                    if (doc.IsConcluded || request.ActionType == DocumentBatchActionTypes.Deletion)
                    {
                        var notificationUserDto = new ParticipantNotificationDto()
                        {
                            Doc = doc,
                            Type = ParticipantNotificationType.Observer,
                            ObserverId = observer.Id
                        };

                        addBatchFlowActionNotificationUserDict(userDictConcludedDocs, notificationUser, notificationUserDto);
                    }
                    else
                    {
                        addBatchNotificationUserDict(userDict, notificationUser);
                    }
                }

                //Include the document creator in the concluded documents notifications
                if (doc.IsConcluded)
                {
                    // The creator is added only for concluded documents, never for deletions of
                    // running ones, and only when CreatedBy is a User.
                    if (doc.CreatedBy is User)
                    {
                        var notificationUser = new NotificationUserObserverDto((User)doc.CreatedBy);
                        var notificationUserDto = new ParticipantNotificationDto()
                        {
                            Doc = doc,
                            Type = ParticipantNotificationType.Creator,
                        };

                        addBatchFlowActionNotificationUserDict(userDictConcludedDocs, notificationUser, notificationUserDto);
                    }
                }
            }

            foreach (var (key, notificationUser) in userDict)
            {
                using (getNotificationLanguage(notificationUser.NotificationLanguage))
                {
                    // Compares user ids, so the acting user gets no notice about their own batch
                    // action even when listed under a different email.
                    if (docSigner.Id != notificationUser.UserId)
                    {
                        var notification = await notificationRepository.CreateBatchNotificationAsync(docSigner.Name, key, notificationUser.UserId, request.ActionType,
                            notificationUser.Name);
                        dbContext.Notifications.Add(notification);
                        notificationList.Add(notification);
                    }
                }
            }

            // The first pass is saved and enqueued before the second starts, and the collections
            // are cleared so the reused list holds only second-pass notifications.
            await dbContext.SaveChangesAsync();
            notificationList.ForEach(n => jobScheduler.Enqueue(n));
            notificationList.Clear();
            userDict.Clear();
            var isDeletion = request.ActionType == DocumentBatchActionTypes.Deletion;
            // For a deletion the flags are (false, true), giving deletion notices. Otherwise they
            // are (true, false), giving conclusion notices; in that case the dictionary only holds
            // concluded documents.
            notificationList = await CreateNotificationsAsync(userDictConcludedDocs, !isDeletion, isDeletion);
            await dbContext.SaveChangesAsync();
            notificationList.ForEach(n => jobScheduler.Enqueue(n));
        }
    }

    private void addBatchNotificationUserDict(Dictionary<string, NotificationUserDto> userDict, NotificationUserDto notificationUser)
    {
        // The first DTO seen for an email wins; later ones with the same email, compared as exact
        // strings, are ignored.
        if (!userDict.ContainsKey(notificationUser.EmailAddress))
            userDict.Add(notificationUser.EmailAddress, notificationUser);
    }

    private void addBatchFlowActionNotificationUserDict(Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> userDict, NotificationUserDto notificationUser, ParticipantNotificationDto flowActionDto)
    {
        if (!userDict.ContainsKey(notificationUser))
        {
            // Each recipient's collection is created with the configured
            // MaximumItemsInBatchNotifications the first time that recipient is seen; later
            // entries are appended to it.
            userDict.Add(notificationUser, new ParticipantNotificationCollectionDto(appGeneralConfig.Value.MaximumItemsInBatchNotifications));
        }
        userDict[notificationUser].Add(flowActionDto);
    }

    public async Task SendPendingDocumentsNotificationAsync(string userEmail)
    {
        using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
        {
            // Uses the default culture because only an email is known; the notification is saved
            // before it is enqueued.
            var not = await notificationRepository.CreatePendingDocumentsNotificationAsync(userEmail);

            dbContext.Notifications.Add(not);
            await dbContext.SaveChangesAsync();
            jobScheduler.Enqueue(not);
        }
    }
    
    public Task<List<Notification>> CreateNotificationsAsync(Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> userNotificationsDict, bool concludedDocuments = false, bool documentDeleted = false)
    {
        // Turns the dictionary into a list of pairs and passes it to the list overload unchanged.
        return CreateNotificationsAsync(userNotificationsDict.ToList(), concludedDocuments, documentDeleted);
    }

    /// <summary>
    /// Creates the notifications for one recipient and one document entry. Deletion takes priority
    /// over every other kind. The results are added to the entry's document, the context and the
    /// document links.
    /// </summary>
    private async Task<List<Notification>> createSingleActionNotificationsAsync(NotificationUserDto user, ParticipantNotificationDto userNotificationDto, bool concludedDocuments = false, bool documentDeleted = false)
    {
        var notifications = documentDeleted ? await notificationRepository.CreateDocumentDeletedNotificationsAsync(userNotificationDto.Doc, user) :
            await concludedDocumentsAsync(user, userNotificationDto, concludedDocuments);
        userNotificationDto.Doc.Notifications.AddRange(notifications);
        dbContext.Notifications.AddRange(notifications);
        await createNotificationDocumentsAsync(notifications, userNotificationDto.Doc);

        return notifications;
    }
    
    /// <summary>
    /// Chooses the repository call from the entry type. Signer and approver entries give conclusion
    /// notices when concludedDocuments is set, otherwise pending signature or approval notices,
    /// which need FlowActionId. Observer entries give conclusion or added-observer notices. Creator
    /// entries give conclusion notices or nothing, and any other type gives an empty list.
    /// </summary>
    private async Task<List<Notification>> concludedDocumentsAsync(NotificationUserDto user, ParticipantNotificationDto userNotificationDto, bool concludedDocuments)
    {
        var doc = userNotificationDto.Doc;

        return userNotificationDto.Type switch
        {
            ParticipantNotificationType.FlowActionSigner =>
                concludedDocuments ? await notificationRepository.CreateDocumentConcludedNotificationsAsync(doc, user) :
                    await notificationRepository.CreatePendingSignatureNotificationsAsync(doc, userNotificationDto.FlowActionId.Value, user, userNotificationDto.RecipientType, userNotificationDto.RuleUserId),
            ParticipantNotificationType.FlowActionApprover =>
                concludedDocuments ? await notificationRepository.CreateDocumentConcludedNotificationsAsync(doc, user) :
                    await notificationRepository.CreatePendingApprovalNotificationsAsync(doc, user, userNotificationDto.FlowActionId.Value, approverRuleUserId: userNotificationDto.RuleUserId),
            ParticipantNotificationType.Observer =>
                concludedDocuments ? await notificationRepository.CreateDocumentConcludedNotificationsAsync(doc, user.EmailAddress, user.UserId, user.Name, userNotificationDto.ObserverId.Value) :
                    await notificationRepository.CreateAddedObserverNotificationsAsync(doc, user, userNotificationDto.ObserverId.Value),
            ParticipantNotificationType.Creator => concludedDocuments ?
                await notificationRepository.CreateDocumentConcludedNotificationsAsync(doc, user.EmailAddress, user.UserId, user.Name, null) :
                [],
            _ => [],
        };
    }

    /// <summary>
    /// Turns each recipient's collection into notifications inside that recipient's language. Null
    /// or empty collections are skipped. A single entry becomes a single-action notification.
    /// Several entries that all use email become one multi-document notification. With mixed
    /// channels, email entries are merged into one multi-document notification and other entries go
    /// out one by one, spaced apart in time.
    /// </summary>
    public async Task<List<Notification>> CreateNotificationsAsync(List<KeyValuePair<NotificationUserDto, ParticipantNotificationCollectionDto>> userNotificationsDict, bool concludedDocuments = false, bool documentDeleted = false)
    {
        var notificationsCreated = new List<Notification>();
        foreach (var userNotificationDtoAux in userNotificationsDict)
        {
            var user = userNotificationDtoAux.Key;
            var userNotificationsDto = userNotificationDtoAux.Value;
            var userNotificationDtoCollection = userNotificationsDto?.Collection;
            using (getNotificationLanguage(user.NotificationLanguage))
            {
                if (userNotificationsDto != null && userNotificationDtoCollection != null && userNotificationDtoCollection.Count > 0)
                {
                    if (userNotificationDtoCollection.Count == 1)
                    {
                        var userNotificationDto = userNotificationDtoCollection.First();
                        notificationsCreated.AddRange(await createSingleActionNotificationsAsync(user, userNotificationDto, concludedDocuments, documentDeleted));
                    }
                    else
                    {
                        // Entries are grouped by RecipientType because only email can carry a
                        // combined multi-document message; SMS or WhatsApp entries are sent
                        // separately.
                        var groupByActionType = userNotificationDtoCollection.GroupBy(c => c.RecipientType);
                        
                        if (groupByActionType.Any(g => g.Key != ParticipantRecipientType.Email))
                        {
                            foreach (var actionGroup in groupByActionType)
                            {
                                if (actionGroup.Key == ParticipantRecipientType.Email)
                                {
                                    // A fresh collection holds only the email entries, so the
                                    // combined message does not list documents reached through
                                    // other channels.
                                    var groupByUserOnly = new ParticipantNotificationCollectionDto(appGeneralConfig.Value.MaximumItemsInBatchNotifications);

                                    foreach (var groupItem in actionGroup)
                                    {
                                        groupByUserOnly.Add(groupItem);
                                    }

                                    notificationsCreated.AddRange(await createNotificationForMultipleDocumentsAsync(user, groupByUserOnly, concludedDocuments, documentDeleted));
                                }
                                else
                                {
                                    // Spaces out non-email messages to the same person. With a
                                    // configured delay of 30 seconds, three SMS entries get no
                                    // delay, then 30 seconds, then 60 seconds; the first keeps its
                                    // default ScheduleDelay.
                                    var delayInSeconds = appGeneralConfig.Value.UngroupedNotificationsDelayInSeconds;
                                    var currentDelay = 0;
                                    foreach (var actionGroupItem in actionGroup)
                                    {
                                        var notificationList = await createSingleActionNotificationsAsync(user, actionGroupItem, concludedDocuments, documentDeleted);
                                        if (currentDelay > 0)
                                        {
                                            notificationList.ForEach(n => n.ScheduleDelay = TimeSpan.FromSeconds(currentDelay));
                                        }
                                        notificationsCreated.AddRange(notificationList);
                                        currentDelay += delayInSeconds;
                                    }
                                }
                            }
                            // Skips the all-email path below, because the mixed groups have
                            // already been handled.
                            continue;
                        }
                        
                        notificationsCreated.AddRange(await createNotificationForMultipleDocumentsAsync(user, userNotificationsDto, concludedDocuments, documentDeleted));
                    }
                }
            }
        }

        return notificationsCreated;
    }

    /// <summary>
    /// Builds the grouped messages for one recipient. Deletion gives one deletion notice. Pending
    /// mode gives pending-action notices when the collection has flow actions and an added-observer
    /// notice when it has observer entries. Conclusion mode gives one conclusion notice. Every
    /// notification is then linked to every distinct document in the collection.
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
                    notifications.AddRange(await notificationRepository.CreatePendingActionNotificationsAsync(notificationUserDto, userNotificationsDto));
                if (userNotificationsDto.HasObserver)
                    notifications.Add(await notificationRepository.CreateMultipleDocumentsAddedObserverNotificationsAsync(notificationUserDto, userNotificationsDto));
            }
            else
            {
                notifications.Add(await notificationRepository.CreateMultipleDocumentsConcludedNotificationAsync(notificationUserDto, userNotificationsDto));
            }            
        }
        dbContext.Notifications.AddRange(notifications);

        // Document ids are deduplicated because one person can hold several entries in the same
        // document; two notifications over three documents give six link rows.
        var docIds = userNotificationsDto.Collection.ConvertAll(n => n.Doc.Id).Distinct().ToList();

        await createNotificationDocumentsAsync(notifications, docIds);

        return notifications;
    }

    public async Task CreateFastSignatureNotificationsAsync(Document doc, List<NotifiedEmailData> notifiedEmails)
    {
        // Each notified email gets a fast-signature completion notice in its language. The notices
        // are added to the document and context only, without document link rows, and nothing is
        // saved here.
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
    /// Email is used whenever the list is null or contains EmailToken. Otherwise SMS takes priority
    /// over WhatsApp. Examples: {SMSToken, WhatsappToken} gives Sms, {EmailToken, SMSToken} gives
    /// Email, and an empty list gives Email.
    /// </summary>
    public ParticipantRecipientType GetRecipientType(IEnumerable<AuthenticationTypes> authenticationTypes)
    {
        if (authenticationTypes != null && !authenticationTypes.Contains(AuthenticationTypes.EmailToken))
        {
            if (authenticationTypes.Contains(AuthenticationTypes.SMSToken))
            {
                return ParticipantRecipientType.Sms;
            }

            if (authenticationTypes.Contains(AuthenticationTypes.WhatsappToken))
            {
                return ParticipantRecipientType.Whatsapp;
            }
        }

        return ParticipantRecipientType.Email;
    }

    public ParticipantRecipientType GetRecipientType(Entities.Signer signer)
    {
        return GetRecipientType(signer.RequiredAuthenticationToSignElectronically);
    }

    public ParticipantRecipientType GetRecipientType(SignRule signRule)
    {
        return GetRecipientType(signRule.RequiredAuthenticationToSignElectronically);
    }

    private async Task createNotificationTransactionsForRecipientTypeAsync(TransactionService transactionService, Subscription subscription, List<Notification> notifications, Agent agent, RecipientType recipientType)
    {
        // Only notifications of the given channel are billed, and the transaction service is not
        // called when there are none.
        var notificationsFiltered = notifications.FindAll(n => n.RecipientType == recipientType);
        if (notificationsFiltered.Any())
        {
            await transactionService.CreateNotificationsAsync(subscription, notificationsFiltered, agent, recipientType);
        }
    }

    public async Task CreateNotificationTransactionsAsync(TransactionService transactionService, Subscription subscription, List<Notification> notifications, Agent agent)
    {
        // Email has no transaction; SMS and WhatsApp are billed separately, in that order.
        await createNotificationTransactionsForRecipientTypeAsync(transactionService, subscription, notifications, agent, RecipientType.Sms);
        await createNotificationTransactionsForRecipientTypeAsync(transactionService, subscription, notifications, agent, RecipientType.Whatsapp);
    }

    public string GetSubjectFromNotificationType(NotificationType type)
    {
        // The resource key is "Subject" followed by the enum name; for example,
        // NotificationType.DocumentExpired looks up "SubjectDocumentExpired".
        return customLocalizerService.GetOrDefault(CustomLocalizers.BusinessMessages, "Subject" + type.ToString());
    }

    public async Task<List<Notification>> NotifyDocumentAttachmentsAddedAsync(Document doc, Agent agent, List<Entities.Attachment> attachments)
    {
        // The NotifyParticipantsOnAttachmentUpdates setting chooses the recipients. Notifications
        // are tracked and returned, but not added to the document's collection or linked through
        // NotificationDocument rows.
        var recipients = getNotificationUsersForActiveParticipantsOrObservers(doc, appGeneralConfig.Value.NotifyParticipantsOnAttachmentUpdates);
        var notifications = new List<Notification>();
        foreach (var recipient in recipients)
        {
            using (getNotificationLanguage(recipient.NotificationLanguage))
            {
                var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.BusinessMessages, "DocumentAttachmentsAdded"), doc.Name);
                var mailModel = await signerMailFormatter.FormatDocumentAttachmentsAddedNotificationAsync(subject, doc, agent, recipient, attachments);

                var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc,
                    recipient, NotificationType.AttachmentsAdded, mailModel.Subject, mailModel.Content);

                notifications.Add(notification);
                dbContext.Notifications.Add(notification);
            }
        }
        return notifications;
    }
    
    public async Task<List<Notification>> NotifyDocumentAttachmentDeletedAsync(Document doc, Agent agent, Entities.Attachment attachment)
    {
        // Uses the same recipient rule and tracking as the attachments-added path, with the
        // deleted attachment passed to the formatter.
        var recipients = getNotificationUsersForActiveParticipantsOrObservers(doc, appGeneralConfig.Value.NotifyParticipantsOnAttachmentUpdates);
        var notifications = new List<Notification>();
        foreach (var recipient in recipients)
        {
            using (getNotificationLanguage(recipient.NotificationLanguage))
            {
                var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.BusinessMessages, "DocumentAttachmentDeleted"), doc.Name);
                var mailModel = await signerMailFormatter.FormatDocumentAttachmentDeletedNotificationAsync(subject, doc, agent, recipient, attachment);

                var notification = await notificationRepository.CreateDocumentActionNotificationAsync(doc,
                    recipient, NotificationType.AttachmentDeleted, mailModel.Subject, mailModel.Content);

                notifications.Add(notification);
                dbContext.Notifications.Add(notification);
            }
        }
        return notifications;
    }
    
    public async Task<Notification> NotifyReportAvailableAsync(User user, string location, Guid? subscriptionId = null)
    {
        using (getNotificationLanguage(user.NotificationLanguage))
        {
            // The notification uses the user's language and is tracked but not saved or enqueued;
            // the caller owns both steps.
            var notification = await notificationRepository.CreateReportAvailableAsync(user, location, subscriptionId);
            dbContext.Notifications.Add(notification);
            return notification;
        }
    }

    public async Task<Notification> NotifyReportErrorAsync(User user, Guid? subscriptionId = null)
    {
        using (getNotificationLanguage(user.NotificationLanguage))
        {
            // Uses the same pattern as the report-available notice: user's language, tracked only,
            // returned to the caller.
            var notification = await notificationRepository.CreateReportErrorAsync(user, subscriptionId);
            dbContext.Notifications.Add(notification);
            return notification;
        }
    }

    public Attachment CreateAttachment(Stream stream, string name, string mimeType)
    {
        // Writes the name into the content type and content disposition as well, so clients that
        // read either header show the same file name.
        var attachment = new Attachment(stream, name, mimeType);
        // Defaults NameEncoding to UTF-8 to avoid incorrect attachment names in Outlook and other email clients.
        attachment.NameEncoding = System.Text.Encoding.UTF8;
        attachment.ContentType.Name = name;
        if (attachment.ContentDisposition != null)
        {
            attachment.ContentDisposition.FileName = name;
        }

        return attachment;
    }

    public async Task<Notification> CreateElectronicSignatureAuthenticationCodeNotificationAsync(ElectronicSignatureAuthenticationCode code,
        Document document, FlowAction flowAction, Guid? signRuleUserId = null)
    {
        // Only flow actions that implement IUserNotifiable can pick a language; for a sign rule,
        // signRuleUserId selects which member's language applies.
        if (flowAction is IUserNotifiable notificationUser)
        {
            using (getNotificationLanguage(notificationUser, signRuleUserId))
            {
                return await notificationRepository.CreateElectronicSignatureAuthenticationCodeNotificationAsync(code, document);
            }
        }

        throw new NotSupportedException($"FlowAction of type {flowAction.GetType()} does not implement IUserNotifiable.");
    }

    public async Task<List<Notification>> CreatePendingSignatureNotificationsAsync(Document doc, Guid actionId, NotificationUserDto user, ParticipantRecipientType recipientType, Guid? signRuleUserId = null, DateTimeOffset? date = null, string forcePhone = null, NotificationLanguage? notificationLanguage = null)
    {
        // The using declaration keeps the language context open until the method returns, which
        // covers the awaited repository call.
        using var languageContext = getNotificationLanguage(notificationLanguage);
        return await notificationRepository.CreatePendingSignatureNotificationsAsync(doc, actionId, user, recipientType, signRuleUserId, date, forcePhone);
    }

    public async Task<List<Notification>> CreatePendingApprovalNotificationsAsync(Document doc, NotificationUserDto user, Guid approverId, DateTimeOffset? date = null, Guid? approverRuleUserId = null, NotificationLanguage? notificationLanguage = null)
    {
        using var languageContext = getNotificationLanguage(notificationLanguage);
        return await notificationRepository.CreatePendingApprovalNotificationsAsync(doc, user, approverId, date, approverRuleUserId);
    }

    public Task<List<Notification>> CreateDocumentConcludedNotificationsAsync(Document document, NotificationUserDto notificationUser)
    {
        using (getNotificationLanguage(notificationUser.NotificationLanguage))
        {
            // Takes the recipient's email, user id and name from the DTO and formats the notice in
            // their notification language.
            return notificationRepository.CreateDocumentConcludedNotificationsAsync(document, notificationUser.EmailAddress, notificationUser.UserId, notificationUser.Name);
        }
    }

    /// <summary>
    /// Merges a user's notifications for a document from two sources. The first is
    /// NotificationDocument links, which also cover multi-document messages. The second is
    /// notifications stored on the document itself, filtered by user id and by email when one is
    /// given. DistinctBy keeps the first model per id, so linked entries win over direct ones.
    /// </summary>
    public async Task<List<NotificationModel>> GetMergedDocumentUserNotificationsAsync(Document doc, Guid userId, string emailAddress)
    {
        var userDocNotifications = await notificationDocumentRepository.SelectByDocumentIdAndUserIdAsync(doc.Id, userId, emailAddress);
        var userNotifications = doc.Notifications.Where(notification => notification.UserId == userId &&
                                                                        (string.IsNullOrEmpty(emailAddress) ||
                                                                         notification.Recipient == emailAddress));
        return userDocNotifications.
            Select(notification => modelConverter.ToModel(notification.Notification, GetSubjectFromNotificationType(notification.Notification.Type))).
            Concat(userNotifications.Select(notification => modelConverter.ToModel(notification, GetSubjectFromNotificationType(notification.Type)))).
            DistinctBy(model => model.Id).
            ToList();
    }

    /// <summary>
    /// For rule actions, ruleUserId picks the member whose language preference applies.
    /// </summary>
    private IDisposable getNotificationLanguage(IUserNotifiable notifiable, Guid? ruleUserId = null)
    {
        return getNotificationLanguage(notifiable.GetNotificationLanguage(ruleUserId));
    }

    /// <summary>
    /// Returns a culture context that callers wrap in using, so localized text applies only inside
    /// that block.
    /// </summary>
    private IDisposable getNotificationLanguage(NotificationLanguage? preferredLanguage)
    {
        return generalConfig.Value.GetCultureInfo(preferredLanguage).CreateContext();
    }
    
    private async Task createNotificationDocumentsAsync(List<Notification> notifications, Document doc)
    {
        // Creates one link row per notification to the given document entity.
        var notificationDocuments = notifications.Select(notification => notificationDocumentRepository.Create(notification, doc)).ToList();
        await dbContext.NotificationDocuments.AddRangeAsync(notificationDocuments);
    }
    
    private async Task createNotificationDocumentsAsync(List<Notification> notifications, List<Guid> documentIds)
    {
        // Links every notification to every document id, giving notifications × documents rows.
        var notificationDocuments = notifications.SelectMany(notification => documentIds.Select(id => notificationDocumentRepository.Create(notification.Id, id))).ToList();
        await dbContext.NotificationDocuments.AddRangeAsync(notificationDocuments);
    }

    private void createNotificationDocuments(Notification notification, Document document)
    {
        // Single-notification form of the document link, used by paths that create one
        // notification per recipient.
        var notificationDocument = notificationDocumentRepository.Create(notification, document);
        dbContext.NotificationDocuments.Add(notificationDocument);
    }
}
