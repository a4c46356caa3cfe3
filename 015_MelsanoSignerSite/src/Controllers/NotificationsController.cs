/*
 * HTTP endpoints for document notifications. Most actions load the target documents through the
 * repository, check the caller's permission on them with the authorization service, and then hand
 * the work to the notification service. The document must be loaded first because the permission
 * check is made against that entity. Edit is the usual permission, batch notify picks one from the
 * action type, and the pending-documents endpoint is guarded by a permission attribute instead of
 * a per-document check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Notifications;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers;

[ApiController]
[Route("api/notifications")]
public class NotificationsController : BusinessController
{
    private readonly DocumentRepository documentRepository;
    private readonly NotificationService notificationService;
    private readonly TransactionService transactionService;
    private readonly IAuthorizationService authService;

    public NotificationsController(BusinessService businessService, DocumentRepository documentRepository, NotificationService notificationService, TransactionService transactionService,
        IAuthorizationService authService) : base(businessService)
    {
        this.documentRepository = documentRepository;
        this.notificationService = notificationService;
        this.transactionService = transactionService;
        this.authService = authService;
    }

    /// <summary>
    /// Obtain mixed notifications for document user.
    /// </summary>
    /// <param name="documentId">Document identification.</param>
    /// <param name="userId">User identification.</param> 
    /// <param name="emailAddress">User email address.</param> 
    [HttpGet("document-user")]
    public async Task<List<NotificationModel>> ListDocumentUserNotificationsAsync(Guid documentId, Guid userId, string emailAddress)
    {
        // The document is loaded before the check because RequirePermissionAsync evaluates Edit
        // against this entity rather than against the raw identifier.
        var doc = await documentRepository.SelectByIdWithNotificationsAsync(documentId);

        await this.authService.RequirePermissionAsync(User, doc, Permissions.Edit);

        var result = await notificationService.GetMergedDocumentUserNotificationsAsync(doc, userId, emailAddress);

        return result;
    }

    /// <summary>
    /// Creates a notification to remember action in a document flow
    /// </summary>
    [DocumentedApi]
    [HttpPost("flow-action-reminder")]
    public async Task CreateFlowActionReminder(CreateFlowActionReminderRequest request)
    {
        // DocumentId is read with the null-forgiving operator and .Value, so a request without it
        // throws InvalidOperationException before any permission check or reminder is made.
        var doc = await documentRepository.SelectSimpleByIdAsync(request.DocumentId!.Value, false);
        await this.authService.RequirePermissionAsync(User, doc, Permissions.Edit);
        await notificationService.CreateFlowActionReminderAsync(transactionService, request);
    }

    [HttpPost("flow-action-reminder/whatsapp")]
    public async Task CreateFlowActionWhatsappReminder(CreateFlowActionWhatsappReminderRequest request)
    {
        // This follows the same load, check and create sequence as the endpoint above, passing the
        // WhatsApp request type to CreateFlowActionReminderAsync.
        var doc = await documentRepository.SelectSimpleByIdAsync(request.DocumentId!.Value, false);
        await this.authService.RequirePermissionAsync(User, doc, Permissions.Edit);
        await notificationService.CreateFlowActionReminderAsync(transactionService, request);
    }

    /// <summary>
    /// Creates a notification to remember action in a document flow for a batch of documents
    /// </summary>
    [HttpPost("/api/documents/notify-batch")]
    public async Task BatchNotify(BatchNotificationRequest request)
    {
        var docs = await documentRepository.SelectByIdsAsync(request.DocumentIds);

        var requiredPermission = getBatchNotificationPermission(request.ActionType);
        // Every loaded document is checked before BatchNotificationAsync is called, so the service
        // only runs once this loop has finished for the whole batch.
        foreach (var d in docs)
        {
            await this.authService.RequirePermissionAsync(User, d, requiredPermission);
        }
        await notificationService.BatchNotificationAsync(request, docs);
    }

    /// <summary>
    /// For example, Cancel maps to Excluding and Refuse maps to Refuse, while any other action type
    /// falls back to Edit.
    /// </summary>
    private static Permissions getBatchNotificationPermission(DocumentBatchActionTypes actionType)
    {
        return actionType switch
        {
            DocumentBatchActionTypes.Cancel => Permissions.Excluding,
            DocumentBatchActionTypes.Refuse => Permissions.Refuse,
            _ => Permissions.Edit
        };
    }

    /// <summary>
    /// Sends an email to users grouping all pending documents they have to sign. Endpoint will create an entry in the log table identifying the user,
    /// the amount of pending documents and the timestamp of the trigger.
    /// </summary>
    [DocumentedApi]
    [RequirePermission(Permissions.Admin | Permissions.Sendtoall)]
    [HttpPost("/api/users/notify-pending")]
    public async Task NotifyPending(EmailListNotificationRequest request)
    {
        // A null body returns without sending anything; a body whose Emails list is null makes
        // Distinct throw ArgumentNullException.
        if (request != null)
        {
            // Distinct uses default string equality, so an address repeated exactly gets one
            // notification, but addresses that differ only in letter case are sent separately;
            // sends are awaited one after another.
            foreach (var email in request.Emails!.Distinct())
            {
                await notificationService.SendPendingDocumentsNotificationAsync(email);
            }
        }
    }

    [HttpPost("flow-action-batch-reminders")]
    public async Task<List<BatchItemResultModel>> CreateFlowActionBatchReminders(CreateFlowActionBatchRemindersRequest request)
    {
        // The documents and the caller's principal go to the service together, which returns one
        // BatchItemResultModel per item as a list.
        var docs = await documentRepository.SelectByIdsAsync(request.DocumentIds);
        return await notificationService.CreateFlowActionBatchRemindersAsync(docs, this.User);
    }
}
