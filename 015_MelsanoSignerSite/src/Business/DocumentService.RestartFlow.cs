using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// Starts the document's flow again (written from its caller, the documents controller's
    /// flow-restart route): every participant waits again and the first step is reopened, its
    /// participants notified and reminded only when asked for.
    /// </summary>
    public async Task RestartFlowAsync(Document doc, bool enableNotifications)
    {
        var notifications = flowActionService.RestartDocumentFlowActions(doc, !enableNotifications);

        doc.Status = DocumentStatus.InProgress;
        doc.StatusUpdateReason = null;
        doc.UpdateDate = timeService.GetDateNow();

        var notificationDict = new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>();
        updateNotificationDictionary(doc, notifications, notificationDict);
        await notificationService.CreateNotificationsAsync(notificationDict);
        if (enableNotifications)
        {
            await reminderService.CreateAsync(doc.FlowActions.Where(fa => fa.Status == ActionStatus.Pending).Select(fa => fa.Id), doc.Subscription);
        }

        await business.AddEventAsync(EventTypes.FlowRestarted, doc, business.CurrentAgent);
        await dbContext.SaveChangesAsync();
        enqueueNotSentNotifications(doc);
    }
}
