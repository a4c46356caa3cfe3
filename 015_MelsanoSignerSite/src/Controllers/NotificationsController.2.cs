/*
 * Exposes HTTP endpoints for listing document notifications, creating flow-action reminders, batch
 * notifications and pending-document emails. Most endpoints first load the target documents from
 * the repository, then check the caller's permission on each document through the authorization
 * service, and only then pass the request to the notification service. The reminder endpoints also
 * hand the transaction service to the notification service. The pending-notification endpoint uses
 * an attribute-level permission instead of per-document checks.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Notifications;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Controllers;

[ApiController]
[Route("api/notifications")]
public class NotificationsController(
    BusinessService businessService,
    DocumentRepository documentRepository,
    NotificationService notificationService,
    TransactionService transactionService,
    IAuthorizationService authService
    ) : BusinessController(businessService)
{
    private readonly DocumentRepository documentRepository = documentRepository;
    private readonly NotificationService notificationService = notificationService;
    private readonly TransactionService transactionService = transactionService;
    private readonly IAuthorizationService authService = authService;

    [HttpGet("document-user")]
    public async Task<List<NotificationModel>> ListDocumentUserNotificationsAsync(
        Guid documentId,
        Guid userId,
        string emailAddress)
    {
        // The document is loaded with its notifications, so one load serves both the permission
        // check and the merge for this user and email address.
        Document document = await documentRepository.SelectByIdWithNotificationsAsync(documentId);
        await authService.RequirePermissionAsync(User, document, Permissions.DOCUMENT_UPDATE);
        List<NotificationModel> result = await notificationService.GetMergedDocumentUserNotificationsAsync(document, userId, emailAddress);
        return result;
    }

    [DocumentedApi]
    [HttpPost("flow-action-reminder")]
    public async Task CreateFlowActionReminder(CreateFlowActionReminderRequest request)
    {
        Document document = await documentRepository.SelectSimpleByIdAsync(request.DocumentId.Value);
        await authService.RequirePermissionAsync(User, document, Permissions.DOCUMENT_UPDATE);
        await notificationService.CreateFlowActionReminderAsync(transactionService, request);
    }

    [HttpPost("flow-action-reminder/whatsapp")]
    public async Task CreateFlowActionWhatsappReminder(CreateFlowActionWhatsappReminderRequest request)
    {
        Document document = await documentRepository.SelectSimpleByIdAsync(request.DocumentId.Value);
        await authService.RequirePermissionAsync(User, document, Permissions.DOCUMENT_UPDATE);
        // The WhatsApp request has its own type, so this same-named service call is chosen by the
        // argument type rather than by a separate method name.
        await notificationService.CreateFlowActionReminderAsync(transactionService, request);
    }

    [HttpPost("/api/documents/notify-batch")]
    public async Task BatchNotify(BatchNotificationRequest request)
    {
        var documents = await documentRepository.SelectByIdsAsync(request.DocumentIds);
        // Every loaded document is checked before any notification is sent. The required
        // permission follows the action type: Cancel needs Cancel, Refuse needs Refuse, and any
        // other action needs document update.
        foreach (var document in documents)
        {
            await authService.RequirePermissionAsync(User, document, request.ActionType switch
            {
                DocumentBatchActionTypes.Cancel => Permissions.Cancel,
                DocumentBatchActionTypes.Refuse => Permissions.Refuse,
                _ => Permissions.DOCUMENT_UPDATE
            });
        }
        await notificationService.BatchNotificationAsync(request, null);
    }

    [DocumentedApi]
    [RequirePermission(Permissions.SYSTEM_USER_NOTIFICATION_CALLBACK, false)]
    [HttpPost("/api/users/notify-pending")]
    public async Task NotifyPending(EmailListNotificationRequest request)
    {
        // A null body is accepted and does nothing.
        if (request is not null)
        {
            // Distinct uses default string equality, so a repeated address gets one notification,
            // but two spellings that differ only in case get one each. Sends run one after
            // another.
            foreach (var item in request.Emails.Distinct())
            {
                await notificationService.SendPendingDocumentsNotificationAsync(item);
            }
        }
    }

    [HttpPost("flow-action-batch-reminders")]
    public async Task<List<BatchItemResultModel>> CreateFlowActionBatchReminders(CreateFlowActionBatchRemindersRequest request)
    {
        var documents = await documentRepository.SelectByIdsAsync(request.DocumentIds);
        // The loaded documents and the calling user are passed together, and the service returns
        // one result model per batch item.
        var result = await notificationService.CreateFlowActionBatchRemindersAsync(documents, User);
        return result;
    }
}
