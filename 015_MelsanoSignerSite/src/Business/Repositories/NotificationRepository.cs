/*
 * Builds Notification entities for email, SMS, WhatsApp and push messages about signing, approval,
 * observers, billing, certificates and terms of use, and reads stored notifications back. Each
 * public Create method picks a formatter (MailFormatter, SignerMailFormatter or
 * WhatsappMessageSerializer), often after issuing an access ticket for the recipient, and passes
 * the rendered body to createAsync. createAsync writes that body to blob storage under a freshly
 * generated id and returns an entity whose Content column is empty; GetContentAsync uses the same
 * id to read the body back. Sender names come from getSenderName, and push messages are added only
 * when isPushNotificationEnabledForUser allows them. Nothing here adds the built entities to the
 * context or saves changes; dbContext is used only by the Select methods.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Text;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business.Repositories;

/// <summary>
/// Every Create method returns unsaved entities, so a caller that needs the rows stored must add
/// and save them. The message body is already in blob storage by the time an entity is returned.
/// </summary>
public class NotificationRepository
{
    private readonly AppDbContext dbContext;
    /// <summary>
    /// Used only by SelectByIdAsync, to raise the not-found API error.
    /// </summary>
    private readonly ExceptionBuilder exception;
    private readonly MailFormatter mailFormatter;
    private readonly IFlowActionTicketProvider flowActionTicketProvider;
    private readonly IObserverTicketProvider observerTicketProvider;
    private readonly CustomLocalizerService customLocalizerService;
    private readonly SignerMailFormatter signerMailFormatter;
    /// <summary>
    /// Stored as the unwrapped Value, read once at construction, unlike appGeneralConfig and
    /// pushNotificationConfig, which keep the IOptions wrapper and read Value on each use.
    /// </summary>
    private readonly GeneralConfig generalConfig;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly IOptions<PushNotificationConfig> pushNotificationConfig;
    private readonly WhatsappMessageSerializer whatsappMessageSerializer;
    private readonly SocialNameFormatter socialNameFormatter;
    private readonly BlobStorage blobStorage;
    /// <summary>
    /// Source of notification ids; each id is also the blob name of that notification's body.
    /// </summary>
    private readonly RT.Comb.ICombProvider combProvider;
    
    public NotificationRepository(
        AppDbContext dbContext,
        ExceptionBuilder exception,
        MailFormatter mailFormatter,
        IOptions<GeneralConfig> generalConfig,
        IFlowActionTicketProvider flowActionTicketProvider,
        IObserverTicketProvider observerTicketProvider,
        CustomLocalizerService customLocalizerService,
        SignerMailFormatter signerMailFormatter,
        IOptions<AppGeneralConfig> appGeneralConfig,
        IOptions<PushNotificationConfig> pushNotificationConfig,
        WhatsappMessageSerializer whatsappMessageSerializer,
        SocialNameFormatter socialNameFormatter,
        BlobStorage blobStorage,
        RT.Comb.ICombProvider combProvider)
    {
        this.dbContext = dbContext;
        this.exception = exception;
        this.mailFormatter = mailFormatter;
        // Only the site name is read from this config, in the SMS authentication-code text.
        this.generalConfig = generalConfig.Value;
        this.flowActionTicketProvider = flowActionTicketProvider;
        this.observerTicketProvider = observerTicketProvider;
        this.customLocalizerService = customLocalizerService;
        this.signerMailFormatter = signerMailFormatter;
        this.appGeneralConfig = appGeneralConfig;
        this.pushNotificationConfig = pushNotificationConfig;
        this.whatsappMessageSerializer = whatsappMessageSerializer;
        this.socialNameFormatter = socialNameFormatter;
        this.blobStorage = blobStorage;
        this.combProvider = combProvider;
    }

    /// <summary>
    /// Common end point for every Create method. The body always goes to blob storage, never into
    /// the row. Optional arguments left null leave the matching columns null; for example, billing
    /// notices pass no documentId and put their invoice, receipt or subscription id in entityId.
    /// </summary>
    private async Task<Notification> createAsync(
        string content,
        NotificationType type,
        RecipientType recipientType,
        string recipient,
        bool isContentHtml = false,
        Guid? documentId = null,
        Guid? userId = null,
        string? subject = null,
        string? senderName = null,
        Guid? entityId = null)
    {
        // One id serves as both the primary key and the blob name. GetContentAsync depends on this
        // link to find the body again.
        var id = combProvider.Create();
        // The blob is written before the entity exists. If storage throws, no Notification is
        // returned, although a blob may already be partly written.
        await SaveContentAsync(id, content);

        var notification = new Notification
        {
            Id = id,
            Subject = subject,
            Content = string.Empty,
            IsContentHtml = isContentHtml,
            Type = type,
            RecipientType = recipientType,
            Recipient = recipient,
            DocumentId = documentId,
            UserId = userId,
            SenderName = senderName,
            EntityId = entityId
        };

        return notification;
    }
    
    /// <summary>
    /// Writes the body as UTF-8 text under the Notifications folder, with the notification id as
    /// the blob name. Calling it again with the same id writes through a fresh write stream for
    /// that name.
    /// </summary>
    public async Task SaveContentAsync(Guid id, string content)
    {
        // Declared before the writer, so the writer is disposed first. It flushes its buffered
        // text into the blob stream before that stream is closed.
        await using var stream = await blobStorage.OpenWriteAsync(BlobStorageFolders.Notifications, id.ToString());
        await using var streamWriter = new StreamWriter(stream, Encoding.UTF8);
        await streamWriter.WriteAsync(content);
    }

    /// <summary>
    /// Rows that still carry inline Content return it directly. Others, including every row built
    /// by createAsync, load the blob named by the notification id. A missing blob surfaces through
    /// whatever OpenReadAsync does for an unknown name.
    /// </summary>
    public async Task<string?> GetContentAsync(Notification notification)
    {
        if (!string.IsNullOrEmpty(notification.Content))
            return notification.Content;

        await using var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Notifications, notification.Id.ToString());
        // Decodes with the same encoding SaveContentAsync used to write, so stored text reads back
        // as written.
        using var sr = new StreamReader(stream, Encoding.UTF8);
        return await sr.ReadToEndAsync();
    }

    /// <summary>
    /// A single HTML email with a localized subject and no document, user or sender name attached.
    /// </summary>
    public Task<Notification> CreatePendingDocumentsNotificationAsync(string userEmail)
    {
        var subject = customLocalizerService.GetOrDefault(CustomLocalizers.Subject, LocalizationKeys.Subject.PendingAction);
        return createAsync(mailFormatter.FormatPendingDocumentsNotification(), NotificationType.PendingAction, RecipientType.Email, userEmail, true, subject: subject);
    }
    
    /// <summary>
    /// Returns one phone or email notification, plus a push notification when the user has a device
    /// token and push is enabled, so the list holds one or two entries. It can hold zero or one
    /// when the phone branch gets a recipient type with no matching case.
    /// </summary>
    public async Task<List<Notification>> CreatePendingSignatureNotificationsAsync(Document? doc, Guid actionId, NotificationUserDto user, ParticipantRecipientType recipientType, Guid? signRuleUserId = null, DateTimeOffset? date = null, string? forcePhone = null)
    {
        const NotificationType type = NotificationType.PendingAction;
        var notifications = new List<Notification>();
        
        // forcePhone overrides the user's stored number. For example, user phone "" with
        // forcePhone "+1 555" still takes the phone branch.
        var phone = user.Phone;
        if (!string.IsNullOrEmpty(forcePhone))
            phone = forcePhone;
        
        // The phone branch needs a number and a recipientType other than None. A user with no
        // number, or with recipientType None, always falls to email, whatever channel was
        // requested.
        if (!string.IsNullOrEmpty(phone) && recipientType != ParticipantRecipientType.None)
        {
            string ticket;
            // Only SMS and Whatsapp are handled. Any other non-None value matches no case, and the
            // method then adds no phone or email notification at all.
            switch (recipientType)
            {
                case ParticipantRecipientType.SMS:
                    // Each channel issues its own ticket kind, bound to the action id and the
                    // number that will receive it.
                    ticket = await flowActionTicketProvider.IssueSMSTicketAsync(actionId, phone, signRuleUserId, date);
                    // The SMS recipient is stored with formatting characters stripped. The
                    // WhatsApp recipient below is stored as given.
                    notifications.Add(await createAsync(mailFormatter.FormatPendingSignatureSMS(doc.Name, ticket), type, RecipientType.Phone, phone.RemovePhoneFormatCharacters(), false, doc?.Id, user.UserId));
                    break;
                case ParticipantRecipientType.Whatsapp:
                    ticket = await flowActionTicketProvider.IssueWhatsappTicketAsync(actionId, phone, signRuleUserId, date);
                    // The WhatsApp body is a serialized message built from the display name,
                    // document and ticket, not an HTML email, so isContentHtml is false.
                    notifications.Add(await createAsync(whatsappMessageSerializer.SerializePendingSignature(type, socialNameFormatter.GetDisplayName(user), doc, ticket), type, RecipientType.WhatsappPhone, phone, false, doc?.Id, user.UserId));
                    break;
            }
        }
        else
        {
            // The email ticket is bound to the email address rather than a phone. It carries the
            // same optional sign-rule user and date as the phone tickets.
            var ticket = await flowActionTicketProvider.IssueEmailTicketAsync(actionId, user.EmailAddress, signRuleUserId, date);
            // The formatter returns both subject and HTML body, localized by the user's
            // notification language.
            var formattedEmail = await signerMailFormatter.FormatPendingSignatureNotificationAsync(doc, ticket, socialNameFormatter.GetDisplayName(user), user.NotificationLanguage);
            notifications.Add(await createAsync(formattedEmail.Content, type, RecipientType.Email, user.EmailAddress,
                true,
                doc?.Id, user.UserId, formattedEmail.Subject, getSenderName(doc)));
        }
        
        // Push is independent of the channel chosen above, so a user reached by SMS can also get a
        // push message.
        if (isPushNotificationEnabledForUser(user))
        {
            // The subject template receives the document name; the body template below receives
            // the document name and the creator's display name.
            var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Subject, LocalizationKeys.Subject.PendingSignatureMobile), doc.Name);
            notifications.Add(await createAsync(
                string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Message, LocalizationKeys.Message.PendingSignatureTextMobile), doc.Name, socialNameFormatter.GetDisplayName(doc.CreatedBy)),
                type, RecipientType.PushNotification, user.MobileDeviceToken, false, doc?.Id, user.UserId,
                mailFormatter.BuildActionUrlSubject(subject, mailFormatter.BuildPrivateSignUri(doc))));
        }
        
        return notifications;
    }

    /// <summary>
    /// The ticket is issued for the document and operator email rather than for a single action.
    /// One operator email can then cover the listed participants.
    /// </summary>
    public async Task<Notification> CreateCentralizedOperatorNotificationAsync(Document doc, string operatorEmail, IReadOnlyCollection<DocumentParticipant> participants, NotificationLanguage? language)
    {
        var ticket = await flowActionTicketProvider.IssueCentralizedEmailTicketAsync(doc.Id, operatorEmail);
        var formattedEmail = await signerMailFormatter.FormatCentralizedOperatorNotificationAsync(doc, ticket, participants, operatorEmail, language);
        return await createAsync(formattedEmail.Content, NotificationType.PendingAction, RecipientType.Email, operatorEmail,
            true,
            doc.Id,
            subject: formattedEmail.Subject, senderName: getSenderName(doc));
    }

    /// <summary>
    /// The caller supplies the ticket. The sender name comes from the first pair's document, so
    /// participants must hold at least one entry or participants[0] throws.
    /// </summary>
    public async Task<Notification> CreateCentralizedOperatorGroupNotificationAsync(DocumentGroup group, Agent creator, string ticket, IReadOnlyList<(Document Doc, DocumentParticipant Participant)> participants, string operatorEmail, NotificationLanguage? language)
    {
        var formattedEmail = await signerMailFormatter.FormatCentralizedOperatorGroupNotificationAsync(group, creator, ticket, participants, operatorEmail, language);
        return await createAsync(formattedEmail.Content, NotificationType.PendingAction, RecipientType.Email, operatorEmail,
            true,
            subject: formattedEmail.Subject, senderName: getSenderName(participants[0].Doc));
    }
    
    /// <summary>
    /// Builds a digest email over every pending item in notificationList, plus an optional push
    /// summary. Both are typed GatheringSignatureConfirmation.
    /// </summary>
    public async Task<List<Notification>> CreatePendingActionNotificationsAsync(NotificationUserDto user, ParticipantNotificationCollectionDto notificationList)
    {
        const NotificationType type = NotificationType.GatheringSignatureConfirmation;
        var notifications = new List<Notification>();
        
        // Only when exactly one document is involved does the notification carry a DocumentId and
        // the push link point at that document. For two or more, DocumentId stays null and the
        // push links to the documents list.
        var singleDocument = notificationList.CountDocuments == 1 ? notificationList.Collection.FirstOrDefault()?.Doc : null; // targeted link
        // Receives the ticket provider itself, not a ticket, so the formatter issues whatever
        // tickets the listed items need.
        var formattedEmail = await signerMailFormatter.FormatPendingActionNotificationAsync(notificationList, user.EmailAddress, flowActionTicketProvider, socialNameFormatter.GetDisplayName(user), user.UserId, user.NotificationLanguage);
        notifications.Add(await createAsync(formattedEmail.Content, type, RecipientType.Email, user.EmailAddress,
            true,
            singleDocument?.Id, user.UserId, formattedEmail.Subject, !notificationList.HasMultipleSubscriptions ? getSenderName(notificationList.Collection.FirstOrDefault()?.Doc) : null));
        
        if (isPushNotificationEnabledForUser(user))
        {
            var subject = customLocalizerService.GetOrDefault(CustomLocalizers.Subject, LocalizationKeys.Subject.PendingActionMobile);
            // Lists distinct creator display names separated by a bare comma. For example,
            // creators A, B, A yield "A,B".
            var subscriptions = string.Join(",", notificationList.CollectionFlowActions.Select(n => socialNameFormatter.GetDisplayName(n.Doc.CreatedBy)).Distinct().ToList());
            notifications.Add(await createAsync(
                string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Message, LocalizationKeys.Message.PendingActionIntroPluralMobile), notificationList.CountDocuments, subscriptions),
                type, RecipientType.PushNotification, user.MobileDeviceToken, false, singleDocument?.Id, user.UserId,
                mailFormatter.BuildActionUrlSubject(subject, singleDocument != null ? mailFormatter.BuildPrivateDocumentUri(singleDocument) : mailFormatter.BuildDocumentsUri())));
        }
        
        return notifications;
    }
    
    /// <summary>
    /// A single HTML email summarizing concluded documents, with no DocumentId. The sender name
    /// follows the same single-subscription rule as the pending digest.
    /// </summary>
    public async Task<Notification> CreateMultipleDocumentsConcludedNotificationAsync(NotificationUserDto user, ParticipantNotificationCollectionDto notificationList)
    {
        var formattedEmail = await signerMailFormatter.FormatConcludedDocumentsAsync(notificationList, observerTicketProvider, socialNameFormatter.GetDisplayName(user));
        return await createAsync(formattedEmail.Content, NotificationType.NotifyTerminationGroup, RecipientType.Email, user.EmailAddress,
            true,
            userId: user.UserId,
            subject: formattedEmail.Subject, senderName: !notificationList.HasMultipleSubscriptions ? getSenderName(notificationList.Collection.FirstOrDefault()?.Doc) : null);
    }

    /// <summary>
    /// Same shape as the pending-signature email path, but always email: approvals have no SMS or
    /// WhatsApp branch. The ticket is bound to the approver id.
    /// </summary>
    public async Task<List<Notification>> CreatePendingApprovalNotificationsAsync(Document doc, NotificationUserDto user, Guid approverId, DateTimeOffset? date = null, Guid? approverRuleUserId = null)
    {
        const NotificationType type = NotificationType.PendingApproval;
        var notifications = new List<Notification>();
        
        var ticket = await flowActionTicketProvider.IssueEmailTicketAsync(approverId, user.EmailAddress, approverRuleUserId, date);
        var formattedEmail = await signerMailFormatter.FormatPendingApprovalNotificationAsync(doc, ticket, socialNameFormatter.GetDisplayName(user), user.NotificationLanguage);
        notifications.Add(await createAsync(formattedEmail.Content, type, RecipientType.Email, user.EmailAddress,
            true,
            doc.Id, user.UserId, formattedEmail.Subject, getSenderName(doc)));
        
        if (isPushNotificationEnabledForUser(user))
        {
            // Push subject and body mirror the pending-signature push, but the link is the private
            // approval URI.
            var subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Subject, LocalizationKeys.Subject.PendingApprovalMobile), doc.Name);
            notifications.Add(await createAsync(
                string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Message, LocalizationKeys.Message.PendingApprovalTextMobile), doc.Name, socialNameFormatter.GetDisplayName(doc.CreatedBy)),
                type, RecipientType.PushNotification, user.MobileDeviceToken, false, doc?.Id, user.UserId,
                mailFormatter.BuildActionUrlSubject(subject, mailFormatter.BuildPrivateApprovalUri(doc))));
        }
        
        return notifications;
    }
    
    /// <summary>
    /// The action type only selects the localized subject. An unsupported type throws before any
    /// blob is written. email is the address notified, while recipient is passed to the formatter
    /// as part of the body.
    /// </summary>
    public Task<Notification> CreateBatchNotificationAsync(string signerName, string email, Guid userId, DocumentBatchActionTypes actionType, string recipient)
    {
        var subject = "";
        switch (actionType)
        {
            case DocumentBatchActionTypes.SignatureConcluded:
                subject = customLocalizerService.GetOrDefault(CustomLocalizers.Subject, LocalizationKeys.Subject.CreateBatchSigned);
                break;
            case DocumentBatchActionTypes.ApprovalConcluded:
                subject = customLocalizerService.GetOrDefault(CustomLocalizers.Subject, LocalizationKeys.Subject.CreateBatchApproved);
                break;
            case DocumentBatchActionTypes.Moved:
                subject = customLocalizerService.GetOrDefault(CustomLocalizers.Subject, LocalizationKeys.Subject.CreateBatchMoved);
                break;
            case DocumentBatchActionTypes.Refused:
                subject = customLocalizerService.GetOrDefault(CustomLocalizers.Subject, LocalizationKeys.Subject.CreateBatchRefused);
                break;
            case DocumentBatchActionTypes.Removed:
                subject = customLocalizerService.GetOrDefault(CustomLocalizers.Subject, LocalizationKeys.Subject.CreateBatchDeleted);
                break;
            default:
                throw new NotSupportedException($"Unsupported type: {actionType}");
        }
        
        return createAsync(mailFormatter.FormatBatchNotification(signerName, actionType, recipient),
            NotificationType.LogBatchNotification, RecipientType.Email, email, true, userId: userId, subject: subject);
    }

    public Task<List<Notification>> CreateAddedObserverNotificationsAsync(Observer observer)
    {
        // Wraps the observer as a NotificationUserDto and reuses the document-based overload,
        // passing the observer id for the observer ticket.
        var notificationUser = new NotificationUserDto(observer);
        return CreateAddedObserverNotificationsAsync(observer.Document, notificationUser, observer.Id);
    }
    
    /// <summary>
    /// Returns a one-entry list. The formatter gets the observer ticket provider so the email can
    /// hold the observer's access link.
    /// </summary>
    public async Task<List<Notification>> CreateAddedObserverNotificationsAsync(Document doc, NotificationUserDto notificationUser, Guid observerId)
    {
        var notifications = new List<Notification>();
        var formattedEmail = await signerMailFormatter.FormatAddedObserverAsync(doc, observerId, observerTicketProvider, socialNameFormatter.GetDisplayName(notificationUser));
        notifications.Add(await createAsync(formattedEmail.Content, NotificationType.AddedObserver, RecipientType.Email, notificationUser.EmailAddress, isContentHtml: true, doc.Id, notificationUser.UserId, formattedEmail.Subject, getSenderName(doc)));
        return notifications;
    }
    
    /// <summary>
    /// Converts the observer to a NotificationUserDto and delegates, so the email goes to the
    /// observer's address with the default HTML flag.
    /// </summary>
    public Task<Notification> CreateDocumentActionObserverNotificationAsync(Observer observer, Document document, NotificationType notificationType, string subject, string content)
    {
        var notificationDto = new NotificationUserDto(observer);
        return CreateDocumentActionNotificationAsync(document, notificationDto, notificationType, subject, content);
    }
    
    /// <summary>
    /// Takes an already rendered subject and body. It only adds the recipient, document link and
    /// sender name.
    /// </summary>
    public Task<Notification> CreateDocumentActionNotificationAsync(Document document, NotificationUserDto notificationDto, NotificationType notificationType, string subject, string content, bool isContentHtml = true)
    {
        return createAsync(content, notificationType, RecipientType.Email, notificationDto.EmailAddress,
            isContentHtml, document.Id, notificationDto.UserId, subject, getSenderName(document));
    }

    /// <summary>
    /// Only this overload passes an observer id, taken from the observer DTO when it has one. The
    /// formatter then gets an observer context it can build a ticket for.
    /// </summary>
    public Task<List<Notification>> CreateDocumentConcludedNotificationsAsync(Document document, NotificationUserObserverDto notificationUser)
    {
        return CreateDocumentConcludedNotificationsAsync(document, notificationUser.EmailAddress, notificationUser.UserId, socialNameFormatter.GetDisplayName(notificationUser), notificationUser.Observer?.Id);
    }
    
    /// <summary>
    /// Passes no observer id, so the formatter is called with a null observerId.
    /// </summary>
    public Task<List<Notification>> CreateDocumentConcludedNotificationsAsync(Document document, NotificationUserDto notificationUser)
    {
        return CreateDocumentConcludedNotificationsAsync(document, notificationUser.EmailAddress, notificationUser.UserId, socialNameFormatter.GetDisplayName(notificationUser));
    }

    /// <summary>
    /// Returns a one-entry list holding a NotifyTermination email.
    /// </summary>
    public async Task<List<Notification>> CreateDocumentConcludedNotificationsAsync(Document document, string email, Guid? userId = null, string userName = null, Guid? observerId = null)
    {
        var notifications = new List<Notification>();
        var formattedEmail = await signerMailFormatter.FormatSignatureConcludedDocumentAsync(document, observerId, observerTicketProvider, userName);
        notifications.Add(await createAsync(formattedEmail.Content, NotificationType.NotifyTermination, RecipientType.Email, email,
            isContentHtml: true,
            document.Id, userId, formattedEmail.Subject, getSenderName(document)));
        return notifications;
    }

    /// <summary>
    /// Builds the observer DTO from the observer and uses the observer-aware overload with the
    /// observer's own document.
    /// </summary>
    public Task<List<Notification>> CreateDocumentConcludedNotificationsAsync(Observer observer)
    {
        return CreateDocumentConcludedNotificationsAsync(observer.Document, new NotificationUserObserverDto(observer));
    }
    
    /// <summary>
    /// An email with no user id; only the address and document are linked.
    /// </summary>
    public async Task<Notification> CreateFastSignatureCompletedNotificationAsync(Document doc, string email)
    {
        var notification = await signerMailFormatter.FormatCompletedFastSignatureAsync(doc);
        return await createAsync(notification.Content, NotificationType.FastSignatureCompleted, RecipientType.Email, email, true, doc.Id,
            subject: notification.Subject, senderName: getSenderName(doc));
    }

    /// <summary>
    /// Reads the recipient from the first observer, so the list must not be empty. The subscription
    /// id and name are filled only when every document shares one subscription. For example,
    /// subscriptions S1, S1, S2 form two groups and both stay null.
    /// </summary>
    public Task<Notification> CreateMultipleDocumentsAddedObserverNotificationsAsync(List<Observer> observers)
    {
        Guid? subscriptionId = null;
        string? senderName = null;
        if (observers.GroupBy(o => o.Document.SubscriptionId).Count() == 1)
        {
            subscriptionId = observers.First().Document.SubscriptionId;
            // Takes the subscription name directly, without the configuration and OwnerId checks
            // that getSenderName applies in the overload below.
            senderName = observers.First().Document.Subscription?.Name;
        }
        
        var notificationUser = new NotificationUserDto(observers.First());
        return CreateMultipleDocumentsAddedObserverNotificationsAsync(notificationUser, observers.ConvertAll(o => (o.Id, o.Document)), subscriptionId, senderName);
    }
    
    /// <summary>
    /// Fills the subscription data only for a single-subscription collection, through
    /// getSenderName.
    /// </summary>
    public Task<Notification> CreateMultipleDocumentsAddedObserverNotificationsAsync(NotificationUserDto notificationUser, ParticipantNotificationCollectionDto notificationList)
    {
        Guid? subscriptionId = null;
        string? senderName = null;
        if (!notificationList.HasMultipleSubscriptions)
        {
            subscriptionId = notificationList.Collection.First().Doc.SubscriptionId;
            senderName = getSenderName(notificationList.Collection.First().Doc);
        }
        
        var observers = notificationList.CollectionObservers;
        // Reads ObserverId.Value, so every observer entry in the collection needs an observer id
        // or this throws.
        return CreateMultipleDocumentsAddedObserverNotificationsAsync(notificationUser, observers.ConvertAll(o => (o.ObserverId.Value, o.Doc)), subscriptionId, senderName);
    }
    
    /// <summary>
    /// One email for all the observer-document pairs, with no DocumentId. The subscription id is
    /// handed to the formatter rather than stored.
    /// </summary>
    public async Task<Notification> CreateMultipleDocumentsAddedObserverNotificationsAsync(NotificationUserDto notificationUser, List<(Guid ObserverId, Document Doc)> observersDocs, Guid? subscriptionId, string? senderName)
    {
        var formattedEmail = await signerMailFormatter.FormatObserversNotificationAsync(observersDocs, observerTicketProvider, socialNameFormatter.GetDisplayName(notificationUser), subscriptionId);
        return await createAsync(formattedEmail.Content, NotificationType.AddedObserver, RecipientType.Email,
            notificationUser.EmailAddress, isContentHtml: true, userId: notificationUser.UserId, subject: formattedEmail.Subject,
            senderName: senderName);
    }
    
    /// <summary>
    /// The channel comes from the code record, and the notification keeps that RecipientType. Only
    /// the email branch sets a subject, a sender name and HTML content. No DocumentId is stored,
    /// even though the document shapes the text.
    /// </summary>
    public async Task<Notification> CreateElectronicSignatureAuthenticationCodeNotificationAsync(ElectronicSignatureAuthenticationCode code, Document document)
    {
        string? subject = null;
        string? senderName = null;
        string recipient;
        string content;
        bool isContentHtml = false;
        const NotificationType type = NotificationType.ObserverOrParticipantCode;
        
        switch (code.RecipientType)
        {
            case RecipientType.Email:
                var formattedEmail = await signerMailFormatter.FormatEmailAuthenticationCodeAsync(document.Name, code.Code, socialNameFormatter.GetDisplayName(code.User), document.SubscriptionId);
                subject = formattedEmail.Subject;
                content = formattedEmail.Content;
                // The null-forgiving operators assume the code record holds the address or number
                // for its own recipient type.
                recipient = code.EmailAddress!;
                isContentHtml = true;
                senderName = getSenderName(document);
                break;
            case RecipientType.Phone:
                recipient = code.PhoneNumber!;
                // The localized template is looked up under the Subject localizer by a literal
                // key. It is formatted with the token placeholder constant and the site name, not
                // with the code itself.
                var message = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Subject, "ElectronicSignatureAuthCode"), Constants.AuthenticationCode.TokenPlaceholder, generalConfig.SiteName);
                // The raw code and the message text are packed into one string, separated by a
                // pipe.
                content = code.Code + "|" + message;
                break;
            case RecipientType.WhatsappPhone:
                recipient = code.PhoneNumber!;
                // The WhatsApp serializer builds the whole body from the type, document and code.
                content = whatsappMessageSerializer.SerializeElectronicSignatureAuthenticationCodeNotification(type, document, code.Code);
                break;
            default:
                // Any other recipient type, such as push, is rejected before anything is stored.
                throw new NotSupportedException($"Invalid recipient type for authentication code: {code.RecipientType}");
        }
        
        return await createAsync(content, type, code.RecipientType, recipient, isContentHtml, userId: code.UserId, subject: subject, senderName: senderName);
    }
    
    /// <summary>
    /// Takes the id, address and display name from the user and delegates.
    /// </summary>
    public Task<Notification> CreateTermsOfUseNotificationAsync(User user, int termsVersionId)
    {
        return CreateTermsOfUseNotificationAsync(user.Id, user.EmailAddress, socialNameFormatter.GetDisplayName(user), termsVersionId);
    }
    
    public Task<Notification> CreateTermsOfUseNotificationAsync(Guid id, string emailAddress, string name, int termsVersionId)
    {
        // The subject comes from a fixed localization key. The body carries the terms version id
        // and the user's name.
        return createAsync(mailFormatter.FormatNewTermOfUse(termsVersionId, name), NotificationType.NotifyUpdateTermsOfUse, RecipientType.Email, emailAddress, 
            true, userId: id, subject: customLocalizerService.GetOrDefault(CustomLocalizers.Subject, LocalizationKeys.Subject.UpdateTermsOfUse));
    }
    
    /// <summary>
    /// Addressed to an administrator. The body names who updated the terms and which version.
    /// </summary>
    public Task<Notification> CreateTermsOfUseUpdatedAdminNotificationAsync(Guid adminId, string adminEmail, string adminName, string updatedByName, int termsVersionId)
    {
        return createAsync(mailFormatter.FormatTermsOfUseUpdatedAdminNotification(updatedByName, adminName, termsVersionId), NotificationType.TermsOfUseUpdated, RecipientType.Email, 
            adminEmail, true, userId: adminId, subject: customLocalizerService.GetOrDefault(CustomLocalizers.Subject, LocalizationKeys.Subject.TermsOfUseUpdatedAdmin));
    }

    /// <summary>
    /// One notification type covers both states. isExpired only switches the subject key and the
    /// formatter text.
    /// </summary>
    public Task<Notification> CreateInstanceSignatureCertificateExpirationNotificationAsync(string email, InstanceSignatureCertificateAuditInfo certificate, int daysRemaining, bool isExpired)
    {
        return createInstanceSignatureCertificateNotificationAsync(
            email,
            NotificationType.InstanceSignatureCertificateExpiration,
            isExpired ? LocalizationKeys.Subject.InstanceSignatureCertificateExpired : LocalizationKeys.Subject.InstanceSignatureCertificateExpiring,
            mailFormatter.FormatInstanceSignatureCertificateExpirationNotification(certificate, daysRemaining, isExpired));
    }

    /// <summary>
    /// Also stored as InstanceSignatureCertificateExpiration, so the pending query below returns it
    /// together with expiry notices.
    /// </summary>
    public Task<Notification> CreateInstanceSignatureCertificateUnusableNotificationAsync(string email)
    {
        return createInstanceSignatureCertificateNotificationAsync(
            email,
            NotificationType.InstanceSignatureCertificateExpiration,
            LocalizationKeys.Subject.InstanceSignatureCertificateUnusable,
            mailFormatter.FormatInstanceSignatureCertificateUnusableNotification());
    }

    public Task<Notification> CreateInstanceSignatureCertificateChangedNotificationAsync(string email, InstanceSignatureCertificateChange change)
    {
        return createInstanceSignatureCertificateNotificationAsync(
            email,
            NotificationType.InstanceSignatureCertificateChanged,
            LocalizationKeys.Subject.InstanceSignatureCertificateChanged,
            mailFormatter.FormatInstanceSignatureCertificateChangedNotification(change));
    }

    /// <summary>
    /// Shared builder for the certificate notices. They carry no user, document or entity id, only
    /// the address, localized subject and body.
    /// </summary>
    private Task<Notification> createInstanceSignatureCertificateNotificationAsync(string email,
        NotificationType type, string subjectKey, string content)
    {
        return createAsync(content, type, RecipientType.Email, email, true,
            subject: customLocalizerService.GetOrDefault(CustomLocalizers.Subject, subjectKey));
    }

    /// <summary>
    /// Both bounds are exclusive. A row created exactly at createdAfter or at createdBefore is not
    /// returned.
    /// </summary>
    public Task<List<Notification>> SelectPendingInstanceSignatureCertificateNotificationsAsync(DateTimeOffset createdAfter, DateTimeOffset createdBefore)
    {
        // The bounds are converted to UTC DateTime values because the creation column is compared
        // as a UTC DateTime.
        var createdAfterUtc = createdAfter.UtcDateTime;
        var createdBeforeUtc = createdBefore.UtcDateTime;
        return dbContext.Notifications
            .Where(n => (n.Type == NotificationType.InstanceSignatureCertificateExpiration
                         || n.Type == NotificationType.InstanceSignatureCertificateChanged)
                        && n.StatusCode == null
                        && n.SendDateUtc == null
                        && n.CreationDateUtc > createdAfterUtc
                        && n.CreationDateUtc < createdBeforeUtc)
            .ToListAsync();
    }

    public async Task<List<Notification>> CreateInvoiceNotificationsAsync(Guid invoiceGuidId, List<string> notifiedEmails, string subject, string content, bool isClosed = true)
    {
        var notifications = new List<Notification>();
        // isClosed picks the type: true gives AdminInvoiceInfo, false gives AdminInvoicePending.
        // The invoice id goes into EntityId.
        foreach (var email in notifiedEmails.Distinct())
            notifications.Add(await createAsync(content, isClosed ? NotificationType.AdminInvoiceInfo : NotificationType.AdminInvoicePending, RecipientType.Email, email, isContentHtml: true, documentId: null, subject: subject, entityId: invoiceGuidId));
        return notifications;
    }

    public async Task<List<Notification>> CreateWebhookAlertNotificationsAsync(Guid subscriptionId, List<string> emails, NotificationType type, string subject, string content)
    {
        var notifications = new List<Notification>();
        foreach (var email in emails.Distinct(StringComparer.OrdinalIgnoreCase))
            notifications.Add(await createAsync(content, type, RecipientType.Email, email, isContentHtml: true, documentId: null, subject: subject, entityId: subscriptionId));

        return notifications;
    }

    /// <summary>
    /// One AdminReceiptInfo email per distinct address, linked to the receipt through EntityId.
    /// </summary>
    public async Task<List<Notification>> CreateReceiptNotificationsAsync(Guid receiptId, List<string> notifiedEmails, string subject, string content)
    {
        var notifications = new List<Notification>();
        foreach (var email in notifiedEmails.Distinct())
            notifications.Add(await createAsync(content, NotificationType.AdminReceiptInfo, RecipientType.Email, email, isContentHtml: true, documentId: null, subject: subject, entityId: receiptId));
        return notifications;
    }

    /// <summary>
    /// No entity id is stored, so these notices cannot be traced back to an invoice by EntityId.
    /// </summary>
    public async Task<List<Notification>> CreateFailedInvoiceChargedNotificationsAsync(List<string> notifiedEmails, string subject, string content)
    {
        var notifications = new List<Notification>();
        foreach (var email in notifiedEmails.Distinct())
            notifications.Add(await createAsync(content, NotificationType.AdminInvoiceChargedFailure, RecipientType.Email, email, isContentHtml: true, documentId: null, userId: null, subject: subject));
        return notifications;
    }

    /// <summary>
    /// Reminders keep the invoice id in EntityId, like the invoice notices.
    /// </summary>
    public async Task<List<Notification>> CreateReminderInvoiceNotificationsAsync(Guid invoiceGuidId, List<string> notifiedEmails, string subject, string content)
    {
        var notifications = new List<Notification>();
        foreach (var email in notifiedEmails.Distinct())
            notifications.Add(await createAsync(content, NotificationType.AdminInvoiceReminder, RecipientType.Email, email, isContentHtml: true, documentId: null, subject: subject, entityId: invoiceGuidId));
        return notifications;
    }

    /// <summary>
    /// Like the failure variant, this stores no entity id.
    /// </summary>
    public async Task<List<Notification>> CreateSuccessInvoiceChargedNotificationsAsync(List<string> notifiedEmails, string subject, string content)
    {
        var notifications = new List<Notification>();
        foreach (var email in notifiedEmails.Distinct())
            notifications.Add(await createAsync(content, NotificationType.AdminInvoiceChargedSuccess, RecipientType.Email, email, isContentHtml: true, documentId: null, userId: null, subject: subject));
        return notifications;
    }

    /// <summary>
    /// A single email with a fixed localized subject and no user, document or entity link.
    /// </summary>
    public Task<Notification> CreateRequestAccessNotificationAsync(string recipient, string content)
    {
        return createAsync(content, NotificationType.RequestAccess, RecipientType.Email, recipient, isContentHtml: true, documentId: null, userId: null, subject: customLocalizerService.GetOrDefault(CustomLocalizers.Subject, LocalizationKeys.Subject.AccessRequest));
    }
    
    /// <summary>
    /// The database query narrows the rows to unsent PendingAction and PendingApproval
    /// notifications for the document. The Status check then runs in memory on those loaded rows,
    /// through the entity's own property.
    /// </summary>
    public async Task<List<Notification>> SelectPendingActionInvitesByDocumentIdAsync(Guid documentId)
    {
        var notifications = await dbContext.Notifications
            .Where(n => n.DocumentId == documentId && !n.SendDateUtc.HasValue && (n.Type == NotificationType.PendingAction || n.Type == NotificationType.PendingApproval))
            .ToListAsync();
        
        return notifications
            .Where(n => n.Status == NotificationStatus.Pending)
            .ToList();
    }
    
    /// <summary>
    /// Uses FirstOrDefaultAsync and turns a missing row into an API error carrying
    /// NotificationNotFound and the requested id, so callers never receive null.
    /// </summary>
    public async Task<Notification> SelectByIdAsync(Guid id)
    {
        return await dbContext.Notifications.FirstOrDefaultAsync(n => n.Id == id) ??
               throw exception.Api(ErrorCodes.NotificationNotFound, new { Id = id });
    }
    
    /// <summary>
    /// A null document gives a null subscription and therefore a null sender name.
    /// </summary>
    private string? getSenderName(Document? document)
    {
        return getSenderName(document?.Subscription);
    }
    
    /// <summary>
    /// Returns the subscription name only when the subscription exists, the flag to use
    /// organization names is on, and the subscription has no OwnerId. For example, with the flag
    /// on, a subscription whose OwnerId is set still yields null.
    /// </summary>
    private string? getSenderName(Subscription? subscription)
    {
        if (subscription == null || !appGeneralConfig.Value.UseOrganizationNameAsNotificationsSenderName || subscription.OwnerId.HasValue)
            return null;
        
        return subscription.Name;
    }
    
    /// <summary>
    /// Both conditions are needed: a stored device token and push enabled in the configuration.
    /// Without either, no push notification is created.
    /// </summary>
    private bool isPushNotificationEnabledForUser(NotificationUserDto user) =>
        !string.IsNullOrEmpty(user.MobileDeviceToken) && pushNotificationConfig.Value.IsEnabled();

    /// <summary>
    /// Returns a one-entry list. The email describes the edit details and the agent who made them,
    /// and is stored with type NotifyTermination.
    /// </summary>
    public async Task<List<Notification>> CreateDocumentInformationUpdatedNotificationsAsync(Document document, Agent agent, NotificationUserObserverDto notificationUser,
        DocumentEventInformationEditedDetailsJson details)
    {
        var notifications = new List<Notification>();
        var formattedEmail = await signerMailFormatter.FormatDocumentInformationUpdatedAsync(document, agent,
            socialNameFormatter.GetDisplayName(notificationUser), details);
        notifications.Add(await createAsync(formattedEmail.Content, NotificationType.NotifyTermination,
            RecipientType.Email, notificationUser.EmailAddress, isContentHtml: true, documentId: document.Id,
            userId: notificationUser.UserId, subject: formattedEmail.Subject, senderName: getSenderName(document)));
        return notifications;
    }
    
    /// <summary>
    /// The location and optional subscription id go only to the formatter. The stored notification
    /// has no sender name and no entity link.
    /// </summary>
    public async Task<Notification> CreateReportAvailableAsync(User user, string location, Guid? subscriptionId = null)
    {
        var formattedEmail = await signerMailFormatter.FormatReportAvailableNotificationAsync(location, socialNameFormatter.GetDisplayName(user), subscriptionId);
        return await createAsync(formattedEmail.Content, NotificationType.ReportAvailable, RecipientType.Email, user.EmailAddress, true, userId: user.Id, subject: formattedEmail.Subject);
    }
    
    /// <summary>
    /// Like the report-available notice, but it carries no location.
    /// </summary>
    public async Task<Notification> CreateReportErrorAsync(User user, Guid? subscriptionId = null)
    {
        var formattedEmail = await signerMailFormatter.FormatReportErrorNotificationAsync(socialNameFormatter.GetDisplayName(user), subscriptionId);
        return await createAsync(formattedEmail.Content, NotificationType.ReportError, RecipientType.Email, user.EmailAddress, true, userId: user.Id, subject: formattedEmail.Subject); 
    }
    
    /// <summary>
    /// Renders the deletion email, then stores it through CreateDocumentActionNotificationAsync as
    /// NotifyDelete with the default HTML flag.
    /// </summary>
    public async Task<List<Notification>> CreateDocumentDeletedNotificationsAsync(Document document, NotificationUserDto notificationDto)
    {
        var formattedEmail = await signerMailFormatter.FormatDeletedDocumentAsync(document, socialNameFormatter.GetDisplayName(notificationDto));
        var model = await CreateDocumentActionNotificationAsync(document, notificationDto, NotificationType.NotifyDelete, formattedEmail.Subject, formattedEmail.Content);
        return new List<Notification>(1){ model }; // it's return a list because signature
    }
    
    /// <summary>
    /// Group deletion digest with no DocumentId. The sender name is set only when all items share
    /// one subscription.
    /// </summary>
    public async Task<Notification> CreateMultipleDocumentsDeletedNotificationAsync(NotificationUserDto user, ParticipantNotificationCollectionDto notificationList)
    {
        var formattedEmail = await signerMailFormatter.FormatDeletedDocumentsAsync(notificationList, socialNameFormatter.GetDisplayName(user));
        return await createAsync(formattedEmail.Content, NotificationType.NotifyDeleteGroup, RecipientType.Email, user.EmailAddress,
            true,
            userId: user.UserId,
            subject: formattedEmail.Subject, senderName: !notificationList.HasMultipleSubscriptions ? getSenderName(notificationList.Collection.FirstOrDefault()?.Doc) : null);
    }
}
