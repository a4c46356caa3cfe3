/*
 * Builds unsaved notification entities for the email, SMS, WhatsApp and mobile push channels used
 * by the signing, approval, observer, authentication-code, terms-of-use, invoice and report flows.
 * Each public create method gathers a subject and body, mostly from the mail formatters, the
 * localizer or the WhatsApp serializer, after issuing a link ticket where the message needs one.
 * Every method then calls createAsync. createAsync takes a new comb Guid, writes the body to blob
 * storage under that Guid, and returns an entity whose Content is empty. GetContentAsync reads the
 * body back. SelectByIdAsync is the only database read.
 */
using RT.Comb;
using Melsano.Signer.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Classes.Implementation;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.EntitiesExternal.Models;
using Melsano.Signer.Site.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories;


public class NotificationRepository
{

    readonly AppDbContext dbContext;
    readonly ExceptionBuilder exception;
    readonly MailFormatter mailFormatter;
    /// <summary>
    /// Holds the unwrapped options Value taken once in the constructor. appGeneralConfig and
    /// pushNotificationConfig are kept as IOptions and read through .Value on each use.
    /// </summary>
    readonly Spa.Engine.Configuration.GeneralConfig generalConfig;
    readonly IFlowActionTicketProvider flowActionTicketProvider;
    readonly IObserverTicketProvider observerTicketProvider;
    readonly CustomLocalizerService customLocalizerService;
    readonly SignerMailFormatter signerMailFormatter;
    readonly IOptions<AppGeneralConfig> appGeneralConfig;
    readonly IOptions<PushNotificationConfig> pushNotificationConfig;
    readonly WhatsappMessageSerializer whatsappMessageSerializer;
    readonly BlobStorage blobStorage;
    /// <summary>
    /// Supplies the COMB Guids from RT.Comb that createAsync uses both as the entity key and as the
    /// blob name.
    /// </summary>
    readonly ICombProvider combProvider;

    public NotificationRepository(
        AppDbContext dbContext,
        ExceptionBuilder exception,
        MailFormatter mailFormatter,
        IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig,
        IFlowActionTicketProvider flowActionTicketProvider,
        IObserverTicketProvider observerTicketProvider,
        CustomLocalizerService customLocalizerService,
        SignerMailFormatter signerMailFormatter,
        IOptions<AppGeneralConfig> appGeneralConfig,
        IOptions<PushNotificationConfig> pushNotificationConfig,
        WhatsappMessageSerializer whatsappMessageSerializer,
        BlobStorage blobStorage,
        ICombProvider combProvider)
    {
        this.dbContext = dbContext;
        this.exception = exception;
        this.mailFormatter = mailFormatter;
        this.generalConfig = generalConfig.Value;
        this.flowActionTicketProvider = flowActionTicketProvider;
        this.observerTicketProvider = observerTicketProvider;
        this.customLocalizerService = customLocalizerService;
        this.signerMailFormatter = signerMailFormatter;
        this.appGeneralConfig = appGeneralConfig;
        this.pushNotificationConfig = pushNotificationConfig;
        this.whatsappMessageSerializer = whatsappMessageSerializer;
        this.blobStorage = blobStorage;
        this.combProvider = combProvider;
    }


    /// <summary>
    /// Shared end point for all create methods. It returns a Notification that is not attached to
    /// dbContext, so the caller must add and save it. The body is written to storage before the
    /// entity is built, so a failing blob write throws and no entity is returned.
    /// </summary>
    private async Task<Entities.Notification> createAsync(
        string content,
        NotificationType type,
        RecipientType recipientType, string recipient,
        bool isContentHtml = false,
        Guid? documentId = null, Guid? userId = null, string? subject = null, string? senderName = null, Guid? entityId = null)
    {
        // The id is made first because the blob name must equal the entity Id for GetContentAsync
        // to find the body later.
        Guid id = combProvider.Create();
        await SaveContentAsync(id, content);
        // Content is left empty on purpose. GetContentAsync treats an empty Content as the signal
        // to read the blob named by Id.
        return new()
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
            EntityId = entityId,
        };
    }

    /// <summary>
    /// Public so a caller can rewrite the stored body for an existing id. The StreamWriter is
    /// disposed by await using, which flushes the text and also disposes the blob stream it wraps.
    /// </summary>
    public async Task SaveContentAsync(Guid id, string content)
    {
        var blobStorage = await this.blobStorage.OpenWriteAsync(BlobStorageFolders.Notifications, id.ToString());
        await using StreamWriter sw = new StreamWriter(blobStorage, Encoding.UTF8);
        await sw.WriteAsync(content);
    }

    /// <summary>
    /// A non-empty inline Content is returned without touching storage. Entities built by
    /// createAsync always fall through to the blob read, which decodes UTF-8 to match
    /// SaveContentAsync.
    /// </summary>
    public async Task<string> GetContentAsync(Notification notification)
    {
        if (!string.IsNullOrEmpty(notification.Content))
        {
            return notification.Content;
        }

        var blobStorage = await this.blobStorage.OpenReadAsync(BlobStorageFolders.Notifications, notification.Id.ToString());
        using StreamReader sr = new StreamReader(blobStorage, Encoding.UTF8);
        return await sr.ReadToEndAsync();
    }


    /// <summary>
    /// Makes one HTML email. The subject comes from GetOrDefault and may be null.
    /// </summary>
    public Task<Notification> CreatePendingDocumentsNotificationAsync(string userEmail)
    {
        string recipient = userEmail;
        string? subject = this.customLocalizerService.GetOrDefault(CustomLocalizers.NotificationKeys, "PendingAction");
        return this.createAsync(this.mailFormatter.FormatPendingDocumentsNotification(), NotificationType.PendingAction,
            RecipientType.Email, recipient, true, subject: subject);
    }


    /// <summary>
    /// Chooses a phone channel (SMS or WhatsApp) or email, then adds a push notification when the
    /// user has push enabled, so the list holds at most two entries. Phone is used when a phone
    /// number is present and recipientType is not Email. Otherwise email is used. Example:
    /// recipientType SMS with an empty phone falls back to email. recipientType None with a phone
    /// set produces no phone and no email entry.
    /// </summary>
    public async Task<List<Notification>> CreatePendingSignatureNotificationsAsync(Document doc, Guid actionId, NotificationUserDto user, ParticipantRecipientType recipientType, Guid? signRuleUserId = null, DateTimeOffset? date = null, string forcePhone = null)
    {
        var type = NotificationType.PendingSign;
        var notifications = new List<Notification>();

        var phone = user.Phone;
        // A non-empty forcePhone replaces the user's stored phone, both for the ticket and as the
        // recipient.
        if (!string.IsNullOrEmpty(forcePhone))
        {
            phone = forcePhone;
        }

        // Send notification to user's phone
        if (!string.IsNullOrEmpty(phone) && recipientType != ParticipantRecipientType.Email)
        {
            // Only SMS and WhatsApp add an entry here. Email cannot reach this switch because of
            // the enclosing condition. None lands in the empty cases, so the email branch is
            // skipped as well.
            switch (recipientType)
            {
                case ParticipantRecipientType.SMS:
                    {
                        // The ticket is tied to the action, the phone, the optional sign-rule user
                        // and date. It is embedded in the SMS text built on the next call.
                        string smsTicket = await this.flowActionTicketProvider.IssueSMSTicketAsync(actionId, phone, signRuleUserId, date);
                        // The SMS recipient is stripped of phone formatting characters. The
                        // WhatsApp recipient below keeps the phone exactly as given.
                        notifications.Add(await this.createAsync(
                            content: mailFormatter.FormatPendingSignatureSMS(doc.Name!, smsTicket),
                            type: type,
                            recipientType: RecipientType.SMS,
                            recipient: phone.RemovePhoneFormatCharacters(),
                            documentId: doc?.Id,
                            userId: user.UserId,
                            isContentHtml: false));

                        break;
                    }
                case ParticipantRecipientType.WhatsApp:
                    {
                        // The WhatsApp body is a serialized template payload, not plain text,
                        // which is why the recipient type is WhatsappTemplate.
                        string whatsappTicket = await this.flowActionTicketProvider.IssueWhatsappTicketAsync(actionId, phone, signRuleUserId, date);
                        notifications.Add(await this.createAsync(
                            content: this.whatsappMessageSerializer.SerializePendingSignature(type, user.Name, doc, whatsappTicket),
                            type: type,
                            recipientType: RecipientType.WhatsappTemplate,
                            recipient: phone,
                            documentId: doc?.Id,
                            userId: user.UserId,
                            isContentHtml: false));
                        break;
                    }
                case ParticipantRecipientType.None:
                case ParticipantRecipientType.Email:
                default:
                    break;

            }
        }
        else
        {
            // Send notification to user's email
            string emailTicket = await this.flowActionTicketProvider.IssueEmailTicketAsync(actionId, user.EmailAddress, signRuleUserId, date);
            // The email ticket is bound to the user's email address. The formatter returns both
            // the HTML body and the subject used below.
            var content = await this.signerMailFormatter.FormatPendingSignatureNotificationAsync(doc: doc, notificationTicket: emailTicket, userName: user.Name);
            notifications.Add(await this.createAsync(
                content: content.Content,
                type: type,
                recipientType: RecipientType.Email,
                recipient: user.EmailAddress,
                documentId: doc?.Id,
                userId: user.UserId,
                isContentHtml: true, subject: content.Subject, senderName: getSenderName(doc)));
        }

        // Send notification for the mobile app
        if (isPushNotificationEnabledForUser(user))
        {
            // The push title is the localized title format with the document name filled in.
            string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.NotificationKeys, Resources.NotificationMessages.PendingSignatureMobile.Keys.Title), doc.Name);

            // The push body fills the document name and creator name into a localized text. The
            // subject pairs the title with the private sign URI through BuildActionUrlSubject. The
            // recipient is the device token, not an address.
            notifications.Add(await this.createAsync(
                content: string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Mobile, Resources.MobileApp.Keys.PendingSignatureTextMobile), doc.Name, doc!.CreatedBy.Name),
                type: type,
                recipientType: RecipientType.Mobile,
                recipient: user.MobileDeviceToken,
                documentId: doc?.Id,
                userId: user.UserId,
                isContentHtml: false,
                subject: mailFormatter.BuildActionUrlSubject(subject, mailFormatter.BuildPrivateSignUri(doc))));
        }

        return notifications;

    }


    /// <summary>
    /// Builds a digest of pending actions as one HTML email, plus a push entry when push is
    /// enabled. The formatter receives the ticket provider so it can issue tickets for each listed
    /// action itself.
    /// </summary>
    public async Task<List<Notification>> CreatePendingActionNotificationsAsync(NotificationUserDto user, ParticipantNotificationCollectionDto notificationList)
    {
        var type = NotificationType.PendingActionDigest;
        // A document is attached only when the digest covers exactly one document. Example:
        // CountDocuments 1 sets DocumentId and links the push to that document. A count of 3
        // leaves doc null and links to the documents list.
        var doc = notificationList.CountDocuments == 1 ? notificationList.Collection.FirstOrDefault()?.Doc : null;
        var content = await this.signerMailFormatter.FormatPendingActionNotificationAsync(notificationList, user.EmailAddress, flowActionTicketProvider, userName: user.Name, userId: user.UserId);

        // The email entry always comes first. Its sender name is set only when all items belong to
        // one subscription.
        var notifications = new List<Notification>
        {
            // Send notification to user's email
            await this.createAsync(
                content: content.Content,
                type: type,
                recipientType: RecipientType.Email,
                recipient: user.EmailAddress,
                documentId: doc?.Id,
                userId: user.UserId,
                isContentHtml: true,
                subject: content.Subject,
                senderName: !notificationList.HasMultipleSubscriptions ? getSenderName(notificationList.Collection.FirstOrDefault()?.Doc) : null)
        };

        // Send notification for the mobile app
        if (isPushNotificationEnabledForUser(user))
        {
            string subject = customLocalizerService.GetOrDefault(CustomLocalizers.NotificationKeys, "PendingActionMobile");
            // Creator names are deduplicated and joined with a bare comma. Example: creators Ana,
            // Ana, Bo give "Ana,Bo".
            string creators = string.Join(",", notificationList.CollectionFlowActions.Select(n => n.Doc.CreatedBy.Name).Distinct().ToList());

            // The push body fills in the document count and the creator list.
            notifications.Add(await this.createAsync(
                content: string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Mobile, Resources.MobileApp.Keys.PendingActionIntroPluralMobile), notificationList.CountDocuments, creators),
                type: type,
                recipientType: RecipientType.Mobile,
                recipient: user.MobileDeviceToken,
                documentId: doc?.Id,
                userId: user.UserId,
                isContentHtml: false,
                subject: mailFormatter.BuildActionUrlSubject(subject, doc is not null ? mailFormatter.BuildPrivateDocumentUri(doc) : mailFormatter.BuildDocumentsUri())));
        }

        return notifications;
    }

    /// <summary>
    /// One HTML email summarising concluded documents. DocumentId stays null because the message
    /// can cover several documents.
    /// </summary>
    public async Task<Notification> CreateMultipleDocumentsConcludedNotificationAsync(NotificationUserDto user, ParticipantNotificationCollectionDto notificationList)
    {
        var content = await this.signerMailFormatter.FormatConcludedDocumentsAsync(notificationList, this.observerTicketProvider, user.Name);

        return await this.createAsync(
            content: content.Content,
            type: NotificationType.DocumentConclusion,
            recipientType: RecipientType.Email,
            recipient: user.EmailAddress,
            documentId: null,
            userId: user.UserId,
            isContentHtml: true,
            subject: content.Subject,
            senderName: !notificationList.HasMultipleSubscriptions ? getSenderName(notificationList.Collection.FirstOrDefault()?.Doc) : null);
    }


    /// <summary>
    /// Issues an approval ticket keyed by approverId to the user's email before formatting, because
    /// the link is embedded in the body. It then adds a push entry when push is enabled.
    /// </summary>
    public async Task<List<Notification>> CreatePendingApprovalNotificationsAsync(Document doc, NotificationUserDto user, Guid approverId, DateTimeOffset? date = null, Guid? approverRuleUserId = null)
    {
        string approvalTicket = await this.flowActionTicketProvider.IssueEmailTicketAsync(approverId, user.EmailAddress, approverRuleUserId, date);

        NotificationType type = NotificationType.PendingApproval;
        var content = await this.signerMailFormatter.FormatPendingApprovalNotificationAsync(doc: doc, notificationTicket: approvalTicket, userName: user.Name);
        // The email entry is always present and first, so callers always get at least one
        // notification.
        var notifications = new List<Notification>
            {
                // Send notification to user's email
                await this.createAsync(
                    content: content.Content,
                    type: type,
                    recipientType: RecipientType.Email,
                    recipient: user.EmailAddress,
                    documentId: doc!.Id,
                    userId: user.UserId,
                    isContentHtml: true,
                    subject: content.Subject,
                    senderName: getSenderName(doc))
            };

        // Send notification for the mobile app
        if (isPushNotificationEnabledForUser(user))
        {
            // The push title fills the document name into the localized approval title. The push
            // link uses the private approval URI rather than the sign URI.
            string subject = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.NotificationKeys, Resources.NotificationMessages.PendingApproval.Keys.Title), doc.Name);
            notifications.Add(await this.createAsync(
                content: string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.Mobile, Resources.MobileApp.Keys.PendingApprovalTextMobile), doc.Name, doc!.CreatedBy.Name),
                type: type,
                recipientType: RecipientType.Mobile,
                recipient: user.MobileDeviceToken,
                documentId: doc?.Id,
                userId: user.UserId,
                isContentHtml: false,
                subject: mailFormatter.BuildActionUrlSubject(subject, mailFormatter.BuildPrivateApprovalUri(doc))));
        }

        return notifications;
    }

    /// <summary>
    /// Picks a localized subject for the batch action type. Any other action type throws
    /// NotSupportedException before any blob is written.
    /// </summary>
    public Task<Notification> CreateBatchNotificationAsync(string signerName, string email, Guid userId, DocumentBatchActionTypes actionType, string recipient)
    {
        string title;
        switch (actionType)
        {
            case DocumentBatchActionTypes.Sign:
                title = customLocalizerService.GetOrDefault(CustomLocalizers.NotificationKeys, Resources.NotificationMessages.CreateBatch.Keys.Signed);
                break;
            case DocumentBatchActionTypes.Approve:
                title = customLocalizerService.GetOrDefault(CustomLocalizers.NotificationKeys, Resources.NotificationMessages.CreateBatch.Keys.Approved);
                break;
            case DocumentBatchActionTypes.Move:
                title = customLocalizerService.GetOrDefault(CustomLocalizers.NotificationKeys, Resources.NotificationMessages.CreateBatch.Keys.Moved);
                break;
            case DocumentBatchActionTypes.Refuse:
                title = customLocalizerService.GetOrDefault(CustomLocalizers.NotificationKeys, Resources.NotificationMessages.CreateBatch.Keys.Refused);
                break;
            case DocumentBatchActionTypes.Delete:
                title = customLocalizerService.GetOrDefault(CustomLocalizers.NotificationKeys, Resources.NotificationMessages.CreateBatch.Keys.Deleted);
                break;
            default:
                throw new NotSupportedException($"Unsupported type: {actionType.GetType()}");
        }

        // The recipient argument goes into the formatted body. The notification is addressed to
        // the email argument.
        var content = mailFormatter.FormatBatchNotification(signerName, actionType, recipient);

        return createAsync(content, NotificationType.DocumentsBatchCompleted, RecipientType.Email, email, true, userId: userId, subject: title);
    }

    /// <summary>
    /// Wraps the observer as the notification user and uses its own document and id.
    /// </summary>
    public Task<List<Notification>> CreateAddedObserverNotificationsAsync(Observer observer)
    {
        var notificationUser = new NotificationUserDto(observer);

        return this.CreateAddedObserverNotificationsAsync(observer.Document, notificationUser, observer.Id);
    }

    /// <summary>
    /// Makes one HTML email per call, returned in a list. The document is dereferenced with the
    /// null-forgiving operator, so a null document fails here.
    /// </summary>
    public async Task<List<Notification>> CreateAddedObserverNotificationsAsync(Document? doc, NotificationUserDto notificationUser, Guid observerId)
    {
        var content = await this.signerMailFormatter.FormatAddedObserverAsync(doc!, observerId, this.observerTicketProvider, notificationUser.Name);
        return new List<Notification>
        {
            await this.createAsync(
                content: content.Content,
                type: NotificationType.AddObserver,
                recipientType: RecipientType.Email,
                recipient: notificationUser.EmailAddress,
                documentId: doc!.Id,
                userId: notificationUser.UserId,
                isContentHtml: true,
                subject: content.Subject,
                senderName: getSenderName(doc))
        };
    }

    /// <summary>
    /// Observer variant of the call below, with HTML content forced.
    /// </summary>
    public Task<Notification> CreateDocumentActionObserverNotificationAsync(Observer observer, Document document, NotificationType notificationType, string subject, string content)
    {
        var notificationUser = new NotificationUserDto(observer);

        return this.CreateDocumentActionNotificationAsync(document, notificationUser, notificationType, subject, content, isContentHtml: true);
    }

    /// <summary>
    /// senderName is passed last without a name. It still binds correctly because every earlier
    /// argument sits in its own parameter position.
    /// </summary>
    public Task<Notification> CreateDocumentActionNotificationAsync(Document document, NotificationUserDto notificationDto, NotificationType notificationType, string subject, string content, bool isContentHtml = true)
        => createAsync(content,
            notificationType,
            recipientType: RecipientType.Email,
            recipient: notificationDto.EmailAddress,
            isContentHtml,
            documentId: document.Id,
            userId: notificationDto.UserId,
            subject: subject, getSenderName(document));


    /// <summary>
    /// Passes the observer id, when there is one, so the formatter can issue an observer ticket for
    /// the link.
    /// </summary>
    public Task<List<Notification>> CreateDocumentConcludedNotificationsAsync(Document document, NotificationUserObserverDto notificationUser) =>
        this.CreateDocumentConcludedNotificationsAsync(document, notificationUser.EmailAddress, notificationUser.UserId, notificationUser.Name, notificationUser.Observer?.Id);

    /// <summary>
    /// No observer id is passed, so the formatter gets null for it.
    /// </summary>
    public Task<List<Notification>> CreateDocumentConcludedNotificationsAsync(Document document, NotificationUserDto notificationUser) =>
        this.CreateDocumentConcludedNotificationsAsync(document, notificationUser.EmailAddress, notificationUser.UserId, notificationUser.Name);

    /// <summary>
    /// All three overloads end here and produce a single-element list of one HTML email.
    /// </summary>
    public async Task<List<Notification>> CreateDocumentConcludedNotificationsAsync(Document document, string email, Guid? userId, string userName, Guid? observerId = null)
    {
        var content = await this.signerMailFormatter.FormatSignatureConcludedDocumentAsync(document, observerId, this.observerTicketProvider, userName);
        return new List<Notification>
            {
                await this.createAsync(
                    content: content.Content,
                    type: NotificationType.SignatureConclusion,
                    recipientType: RecipientType.Email,
                    recipient: email,
                    documentId: document.Id,
                    userId: userId,
                    isContentHtml: true,
                    subject: content.Subject,
                    senderName: getSenderName(document))
            };
    }

    /// <summary>
    /// Builds the observer-aware user from the observer and routes through the observer overload.
    /// </summary>
    public Task<List<Notification>> CreateDocumentConcludedNotificationsAsync(Observer observer) =>
        this.CreateDocumentConcludedNotificationsAsync(observer.Document, new NotificationUserObserverDto(observer));

    /// <summary>
    /// The recipient is a bare email with no user id attached.
    /// </summary>
    public async Task<Notification> CreateFastSignatureCompletedNotificationAsync(Document doc, string email)
    {
        var content = await this.signerMailFormatter.FormatCompletedFastSignatureAsync(doc);
        return await this.createAsync(
                    content: content.Content,
                    type: NotificationType.FastSignatureCompleted,
                    recipientType: RecipientType.Email,
                    recipient: email,
                    documentId: doc.Id,
                    userId: null,
                    isContentHtml: true,
                    subject: content.Subject,
                    senderName: getSenderName(doc));
    }

    /// <summary>
    /// The subscription id and name are set only when every observer's document shares one
    /// SubscriptionId. Example: subscriptions S1, S1, S2 form two groups, so both stay null. The
    /// recipient comes from the first observer only. An empty list makes First throw
    /// InvalidOperationException. The subscription name is passed straight as senderName, without
    /// the checks in getSenderName.
    /// </summary>
    public Task<Notification> CreateMultipleDocumentsAddedObserverNotificationsAsync(List<Observer> observers)
    {
        Guid? subscriptionId = null;
        string? subscriptionName = null;
        if (observers.GroupBy(o => o.Document.SubscriptionId).Count() == 1)
        {
            subscriptionId = observers.First().Document.SubscriptionId;
            subscriptionName = observers.First().Document.Subscription?.Name;
        }

        var notificationUser = new NotificationUserDto(observers.First());

        return this.CreateMultipleDocumentsAddedObserverNotificationsAsync(notificationUser, observers.ConvertAll(o => (o.Id, o.Document)), subscriptionId, subscriptionName);
    }



    /// <summary>
    /// With a single subscription, the first item's subscription id and getSenderName result are
    /// used. Each observer entry must have an ObserverId, because .Value throws on null.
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

        var observersDocs = notificationList.CollectionObservers;

        return this.CreateMultipleDocumentsAddedObserverNotificationsAsync(notificationUser, observersDocs.ConvertAll(o => (o.ObserverId!.Value, o.Doc)), subscriptionId, senderName);
    }

    /// <summary>
    /// One HTML email listing all observed documents. DocumentId stays null since several documents
    /// may be included.
    /// </summary>
    public async Task<Notification> CreateMultipleDocumentsAddedObserverNotificationsAsync(NotificationUserDto notificationUser, List<(Guid observerId, Document document)> observersDocs, Guid? subscriptionId, string? senderName)
    {
        var content = await this.signerMailFormatter.FormatObserversNotificationAsync(observersDocs, observerTicketProvider, notificationUser.Name, subscriptionId);

        return await this.createAsync(
            content: content.Content,
            type: NotificationType.AddObserver,
            recipientType: RecipientType.Email,
            recipient: notificationUser.EmailAddress,
            documentId: null,
            userId: notificationUser.UserId,
            isContentHtml: true,
            subject: content.Subject,
            senderName: senderName);
    }

    /// <summary>
    /// Builds the authentication-code message for the channel stored on the code. Only email gets
    /// HTML, a subject and a sender name. None and unknown values throw NotSupportedException.
    /// </summary>
    public async Task<Notification> CreateElectronicSignatureAuthenticationCodeNotificationAsync(ElectronicSignatureAuthenticationCode code, Document document)
    {
        string? subject = null;
        string content;
        string recipient;

        bool htmlContent = false;
        Melsano.Signer.Api.NotificationType type = NotificationType.ElectronicSignatureAuthCode;
        string? senderName = null;

        switch (code.RecipientType)
        {
            case RecipientType.Email:
            {
                var formatedMessage = await signerMailFormatter.FormatEmailAuthenticationCodeAsync(document.Name, code.Code, code.User?.Name, document.SubscriptionId);
                subject = formatedMessage.Subject;
                content = formatedMessage.Content;
                recipient = code.EmailAddress!;
                htmlContent = true;
                senderName = getSenderName(document);
                break;
            }
            case RecipientType.SMS:
            {
                recipient = code.PhoneNumber!;
                var notificationContentMsg = string.Format(customLocalizerService.GetOrDefault(CustomLocalizers.NotificationKeys, "ElectronicSignatureAuthCode"), AuthenticationCode.TokenPlaceholder, generalConfig.SiteName);
                // The SMS content carries the code before a pipe, then a localized message. That
                // message contains AuthenticationCode.TokenPlaceholder in place of the code, plus
                // the site name.
                content = $"{code.Code}|{notificationContentMsg}";
                break;
            }
            case RecipientType.WhatsappTemplate:
            {
                recipient = code.PhoneNumber!;
                content = this.whatsappMessageSerializer.SerializeElectronicSignatureAuthenticationCodeNotification(type, document, code.Code);
                break;
            }
            case RecipientType.None:
            default:
                throw new NotSupportedException($"Invalid recipient type for authentication code: {code.RecipientType}");
        }

        // The recipient type is copied from the code. The document shapes the text but is not
        // attached as DocumentId.
        return await this.createAsync(
            content: content,
            type: type,
            recipientType: code.RecipientType,
            recipient: recipient,
            isContentHtml: htmlContent,
            userId: code.UserId,
            subject: subject,
            senderName: senderName);
    }

    /// <summary>
    /// Unpacks the user's id, address and name for the overload below.
    /// </summary>
    public Task<Notification> CreateTermsOfUseNotificationAsync(User user, int termsVersionId) =>
        this.CreateTermsOfUseNotificationAsync(user.Id, user.EmailAddress, user.Name, termsVersionId);

    /// <summary>
    /// The subject lookup uses the null-forgiving operator, so a missing localization is passed on
    /// as null.
    /// </summary>
    public Task<Notification> CreateTermsOfUseNotificationAsync(Guid id, string emailAddress, string name, int termsVersionId)
    {

        return this.createAsync(
            content: this.mailFormatter.FormatNewTermOfUse(termsVersionId, name),
            type: NotificationType.UpdatedTermsOfUse,
            recipientType: RecipientType.Email,
            recipient: emailAddress,
            isContentHtml: true,
            userId: id,
            subject: this.customLocalizerService.GetOrDefault(CustomLocalizers.NotificationKeys, Resources.NotificationMessages.UpdateTermsOfUse.Keys.Subject)!
        );
    }

    /// <summary>
    /// Sends the admin an HTML email naming who updated the terms and which version.
    /// </summary>
    public Task<Notification> CreateTermsOfUseUpdatedAdminNotificationAsync(Guid adminId, string adminEmail, string adminName, string updatedByName, int termsVersionId)    {
        return this.createAsync(
            content: this.mailFormatter.FormatTermsOfUseUpdatedAdminNotification(updatedByName,adminName, termsVersionId),
            type: NotificationType.TermsOfUseUpdatedAdmin,
            recipientType: RecipientType.Email,
            recipient: adminEmail,
            isContentHtml: true,
            userId: adminId,
            subject: this.customLocalizerService.GetOrDefault(CustomLocalizers.NotificationKeys, Resources.NotificationMessages.TermsOfUseUpdatedAdmin.Keys.Subject)!
        );
    }

    /// <summary>
    /// One email per distinct address, compared by ordinal string equality. Example: a, a, B gives
    /// two notifications, and a and A would count as different. isClosed picks InvoiceEmission or
    /// InvoiceUpdateEmission, and the invoice Guid is stored as EntityId.
    /// </summary>
    public async Task<List<Notification>> CreateInvoiceNotificationsAsync(Guid invoiceGuidId, List<string> notifiedEmails, string subject, string content, bool isClosed = true)
    {
        var notifications = new List<Notification>();
        foreach (var email in notifiedEmails.Distinct())
        {
            notifications.Add(await this.createAsync(
                content: content,
                type: isClosed ? NotificationType.InvoiceEmission : NotificationType.InvoiceUpdateEmission,
                recipientType: RecipientType.Email,
                recipient: email,
                isContentHtml: true,
                entityId: invoiceGuidId,
                subject: subject
            ));
        }
        return notifications;
    }

    /// <summary>
    /// Same per-address pattern as invoices, with the receipt id stored as EntityId.
    /// </summary>
    public async Task<List<Notification>> CreateReceiptNotificationsAsync(Guid receiptId, List<string> notifiedEmails, string subject, string content)
    {
        var notifications = new List<Notification>();
        foreach (var email in notifiedEmails.Distinct())
        {
            notifications.Add(await this.createAsync(
                content: content,
                type: NotificationType.InvoiceReceipt,
                recipientType: RecipientType.Email,
                recipient: email,
                isContentHtml: true,
                entityId: receiptId,
                subject: subject
            ));
        }
        return notifications;
    }

    /// <summary>
    /// Same per-address pattern, with no EntityId because no invoice id is supplied.
    /// </summary>
    public async Task<List<Notification>> CreateFailedInvoiceChargedNotificationsAsync(List<string> notifiedEmails, string subject, string content)
    {
        var notifications = new List<Notification>();
        foreach (var email in notifiedEmails.Distinct())
        {
            notifications.Add(await this.createAsync(
                content: content,
                type: NotificationType.InvoiceFailed,
                RecipientType.Email,
                recipient: email,
                isContentHtml: true,
                subject: subject
            ));
        }
        return notifications;
    }

    /// <summary>
    /// Same per-address pattern, linking each notification to the invoice through EntityId.
    /// </summary>
    public async Task<List<Notification>> CreateReminderInvoiceNotificationsAsync(Guid invoiceGuidId, List<string> notifiedEmails, string subject, string content)
    {
        var notifications = new List<Notification>();
        foreach (var email in notifiedEmails.Distinct())
        {
            notifications.Add(await this.createAsync(
                content: content,
                type: NotificationType.InvoiceExpiring,
                RecipientType.Email,
                recipient: email,
                isContentHtml: true,
                entityId: invoiceGuidId,
                subject: subject
            ));
        }
        return notifications;
    }

    /// <summary>
    /// Same per-address pattern, with no EntityId.
    /// </summary>
    public async Task<List<Notification>> CreateSuccessInvoiceChargedNotificationsAsync(List<string> notifiedEmails, string subject, string content)
    {
        var notifications = new List<Notification>();
        foreach (var email in notifiedEmails.Distinct())
        {
            notifications.Add(await this.createAsync(
                content: content,
                type: NotificationType.InvoiceClosedSuccessfully,
                RecipientType.Email,
                recipient: email,
                isContentHtml: true,
                subject: subject
            ));
        }
        return notifications;
    }

    /// <summary>
    /// The body is supplied by the caller. Only the subject is localized here.
    /// </summary>
    public Task<Notification> CreateRequestAccessNotificationAsync(string recipient, string content)
    {
        return this.createAsync(
            content: content,
            type: NotificationType.AccessRequest,
            recipientType: RecipientType.Email,
            recipient: recipient,
            isContentHtml: true,
            subject: this.customLocalizerService.GetOrDefault(CustomLocalizers.NotificationKeys, Resources.NotificationMessages.AccessRequest.Keys.Subject)!);

    }

    /// <summary>
    /// A missing row throws the API NotificationNotFound error with the id in the logging metadata,
    /// instead of returning null.
    /// </summary>
    public async Task<Notification> SelectByIdAsync(Guid id)
    {
        var notification = await this.dbContext.Notifications.FirstOrDefaultAsync(n => n.Id == id);

        return notification ?? throw this.exception.Api(ErrorCodes.NotificationNotFound, loggingMetadata: new { id });
    }

    /// <summary>
    /// A null document or a document without a subscription yields null.
    /// </summary>
    private string? getSenderName(Document? document)
    {
        return this.getSenderName(document?.Subscription);
    }

    /// <summary>
    /// Returns the subscription name only when the configuration flag is on and the subscription
    /// has no OwnerId. Example: flag on, OwnerId null, Name "Acme" gives "Acme". Flag off, or any
    /// OwnerId, gives null, which leaves SenderName unset.
    /// </summary>
    private string? getSenderName(Subscription? subscription)
    {
        if (subscription == null || !this.appGeneralConfig.Value.UseOrganizationNameAsNotificationsSenderName || subscription.OwnerId != null)
        {
            return null;
        }

        return subscription.Name;
    }

    /// <summary>
    /// Push needs both a stored device token and push enabled in configuration. Either one missing
    /// skips every push entry.
    /// </summary>
    private bool isPushNotificationEnabledForUser(NotificationUserDto user)
    {
        return !string.IsNullOrEmpty(user.MobileDeviceToken) && this.pushNotificationConfig.Value.IsEnabled();
    }

    /// <summary>
    /// One HTML email describing the edited document information, built from the edit details and
    /// the acting agent.
    /// </summary>
    public async Task<List<Notification>> CreateDocumentInformationUpdatedNotificationsAsync(Document document, Agent agent, NotificationUserObserverDto notificationUser, DocumentEventInformationEditedDetailsJson details)
    {
        var content = await this.signerMailFormatter.FormatDocumentInformationUpdatedAsync(document, agent, notificationUser.Name, details);
        return new List<Notification>
        {
            await this.createAsync(
                content: content.Content,
                type: NotificationType.SignatureConclusion,
                recipientType: RecipientType.Email,
                recipient: notificationUser.EmailAddress,
                documentId: document.Id,
                userId: notificationUser.UserId,
                isContentHtml: true,
                subject: content.Subject,
                senderName: getSenderName(document))
        };
    }

    /// <summary>
    /// Sends the report location to the user as one HTML email, with no document attached.
    /// </summary>
    public async Task<Notification> CreateReportAvailableAsync(User user, string location, Guid? subscriptionId = null)
    {
        var content = await this.signerMailFormatter.FormatReportAvailableNotificationAsync(location, user.Name, subscriptionId);
        return await this.createAsync(
                    content: content.Content,
                    type: NotificationType.ReportAvailable,
                    recipientType: RecipientType.Email,
                    recipient: user.EmailAddress,
                    userId: user.Id,
                    isContentHtml: true,
                    subject: content.Subject );
    }

    /// <summary>
    /// Error counterpart of the report email, with no location.
    /// </summary>
    public async Task<Notification> CreateReportErrorAsync(User user, Guid? subscriptionId = null)
    {
        var content = await this.signerMailFormatter.FormatReportErrorNotificationAsync(user.Name, subscriptionId);
        return await this.createAsync(
                    content: content.Content,
                    type: NotificationType.ReportError,
                    recipientType: RecipientType.Email,
                    recipient: user.EmailAddress,
                    userId: user.Id,
                    isContentHtml: true,
                    subject: content.Subject );
    }

  /// <summary>
  /// Delegates to CreateDocumentActionNotificationAsync, so the content is HTML and the sender name
  /// follows getSenderName. The result is wrapped in a list of one.
  /// </summary>
  public async Task<List<Notification>> CreateDocumentDeletedNotificationsAsync(Document document, NotificationUserDto notificationDto)
  {
    var content = await this.signerMailFormatter.FormatDeletedDocumentAsync(document, notificationDto.Name);
    var notification = await CreateDocumentActionNotificationAsync(document, notificationDto, NotificationType.DocumentDeleted, content.Subject, content.Content);

    return new List<Notification>(1)
    {
      notification
    };
  }

  /// <summary>
  /// One summary email for several deleted documents, with DocumentId null. The sender name is set
  /// only when a single subscription is involved.
  /// </summary>
  public async Task<Notification> CreateMultipleDocumentsDeletedNotificationAsync(NotificationUserDto user, ParticipantNotificationCollectionDto notificationList)
  {
    var content = await this.signerMailFormatter.FormatDeletedDocumentsAsync(notificationList, user.Name);

    return await this.createAsync(
      content: content.Content,
      type: NotificationType.DocumentsBatchCompleted,
      recipientType: RecipientType.Email,
      recipient: user.EmailAddress,
      documentId: null,
      userId: user.UserId,
      isContentHtml: true,
      subject: content.Subject,
      senderName: !notificationList.HasMultipleSubscriptions ? getSenderName(notificationList.Collection.FirstOrDefault()?.Doc) : null);
  }

}
