/*
 * Runs the holder-side steps of an order: finishing video identification, attaching uploaded
 * holder files and additional documents, replacing the holder photo, completing pre-validation,
 * approving, and opening pendencies. The public methods change the order in memory, record events
 * through entitiesRepository, and then persist with UpdateAndSaveOrderAsync. Notification objects
 * are built before that save and enqueued only after it. Blob cleanup of uploads, replaced photos
 * and old dossiers runs last, so a failed save leaves stored data in place. Pre-validation
 * completion is re-checked on each capture, and it gates webhooks that notifyCreatorAsync sends to
 * the order creator.
 */
using WebhookEventTypes = Melsano.AmpliaRegNg.Api.WebhookEventTypes;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;
using Order = Melsano.AmpliaRegNg.Site.Entities.Order;
using Melsano.Abstractions;
using Melsano.Amplia.Api;
using Melsano.Amplia.Client;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using OrderStatus = Melsano.AmpliaRegNg.Api.OrderStatus;

namespace Melsano.AmpliaRegNg.Site.Business;

public partial class OrderService : IOrderService
{
    public async Task<CompleteVideoIdentificationResponse> CompleteVideoIdentificationAsync(
        Order order, System.Security.Claims.ClaimsPrincipal claimsPrincipal)
    {
        // Rejects the call before any state changes, so an order without a session is left
        // untouched.
        if (!order.VideoIdentificationSessionId.HasValue)
            throw new ApiException(ErrorCodes.CannotFindVideoIdentificationSessionBySessionUniqueId,
                $"Unable to find video identification session for order {order.Id}");

        await SetStatusAsync(order, OrderStatus.PendingValidation);

        // Records when the order entered validation, using the injected time provider rather than
        // the system clock.
        order.VideoIdentificationValidationQueueEnterDate = timeProvider.Now;

        entitiesRepository.AddEvent(null, EventTypes.OrderVideoIdentificationSessionCompleted, order,
            $"Session: {order.VideoIdentificationSessionId}");

        // Records a video identification charge request transaction against this order.
        orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.VideoIdChargeRequest, 1);

        // Issue key 1 is generated only when none is stored yet, so repeating this call keeps and
        // returns the same key. The key is stored in protected form through the data protection
        // provider.
        if (!orderConfig.Value.DisableIssueKey1 && string.IsNullOrEmpty(order.ProtectedIssueKey1))
        {
            var issueKey = issueKeyGenerator.Generate();
            order.SetIssueKey1(dataProtectionProvider, issueKey);
        }

        await notifyCreatorAsync(order, WebhookEventTypes.VideoIdConcluded);
        await UpdateAndSaveOrderAsync(order);

        // Returns the unprotected key 1, or null when issue key 1 is disabled by configuration.
        return new()
        {
            IssueKey1 = orderConfig.Value.DisableIssueKey1 ? null : order.GetIssueKey1(dataProtectionProvider)
        };
    }

    /// <summary>
    /// Returns true only when validation steps are enabled, BioFacial is already completed, and the
    /// request adds a front ID document with a subtype or deletes an existing one. A deleted id
    /// with no match in existingHolderDocs counts as false. For example, deleting a front ID
    /// without a subtype gives false.
    /// </summary>
    private bool shouldResetValidationStep(Order order, UpdateHolderDocumentsRequest request,
        List<HolderFile> existingHolderDocs)
    {
        if (!order.Type.ValidationsStepEnabled
            || !order.CompletedValidationSteps.Contains(OrderValidationSteps.BioFacial))
            return false;

        return request
            .AddedDocuments
            .Any(ad => ad.Type == HolderFileTypes.IdDocumentFront.ToString() && ad.Subtype.HasValue)
            || request
                .DeletedDocuments
                .Any(dd =>
                {
                    var existingDocumentToDelete = existingHolderDocs.FirstOrDefault(d => d.Id == dd);

                    if (existingDocumentToDelete != null)
                        return existingDocumentToDelete.Type == HolderFileTypes.IdDocumentFront.ToString()
                            && existingDocumentToDelete.Subtype.HasValue;

                    return false;
                });
    }

    public async Task<AddHolderFilesResponse> AddHolderFilesAsync(Order order,
        AddHolderFilesRequest request, HolderType holderType)
    {
        EnsureOrderDataIsEditable(order);

        // The holder type can be set once and then only repeated with the same id. A different id
        // is rejected.
        if (order.HolderTypeId.HasValue
            && order.HolderTypeId.Value != holderType.Id)
            throw new ApiException(ErrorCodes.OperationNotAllowed,
                $"Order {order.Id} already has a holder type and it cannot be changed by this API");

        ensureHolderTypeIsAllowed(order.Type, holderType);

        order.HolderType = holderType;

        // Validates every type, subtype and document part against the holder type before any blob
        // is copied, so an invalid request copies nothing.
        validateBaseHolderFile(request.HolderFiles.Select(hf => (hf.Type, hf.Subtype, hf.DocumentPart)), order.HolderType);

        var holderFiles = new List<HolderFile>();
        var filesToDelete = new List<Guid>();

        foreach (var hf in request.HolderFiles)
        {
            // Each holder file gets a fresh id, separate from the upload id, and its blob is
            // stored under that new id.
            var holderFile = new HolderFile()
            {
                Id = Guid.NewGuid(),
                Holder = order.Holder,
                FileName = hf.File.Name,
                MimeType = hf.File.ContentType,
                Type = hf.Type,
                CreationDate = timeProvider.Now,
                Subtype = hf.Subtype,
                DocumentPart = hf.DocumentPart
            };

            // Copies rather than moves the blob. The upload is deleted only after the order is
            // saved, so a failed save leaves the upload in place for a retry.
            await blobStorage.CopyAsync(BlobStorageFolders.Uploads, hf.File.Id, BlobStorageFolders.HolderFiles, holderFile.Id);
            await dbContext.HolderFiles.AddAsync(holderFile);
            holderFiles.Add(holderFile);
            filesToDelete.Add(hf.File.Id);
        }

        var holderFileIds = holderFiles.ConvertAll(hf => hf.Id).ToList();

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.HolderFileUploaded,
                order, $"Added holder files {string.Join(", ", holderFileIds)}");

        // Sets CnhUploaded once any file in the request has the DriverLicense subtype. It is never
        // cleared here, because the check runs only while the flag is false. A null subtype is
        // read as the enum's default value.
        if (order is BrazilOrder bo && !bo.CnhUploaded)
            bo.CnhUploaded = request.HolderFiles.Any(hf => hf.Subtype.GetValueOrDefault() == HolderFileSubtypes.DriverLicense);

        await UpdateAndSaveOrderAsync(order);

        // Upload deletions run after the save. A failure is logged and swallowed because the
        // holder files are already persisted, and the leftover upload blob simply remains.
        foreach (var ftd in filesToDelete)
        {
            try
            {
                await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.Uploads, ftd);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Failed to delete blob {ftd} from Uploads after adding holder file");
                // Ignoring exceptions deleting blobs
            }
        }

        return new()
        {
            HolderFileIds = holderFileIds
        };
    }

    /// <summary>
    /// Stores every file as an AdditionalDoc with no subtype or document part. It uses the same
    /// copy, save, then delete-upload sequence as AddHolderFilesAsync.
    /// </summary>
    public async Task AddAdditionalDocumentAsync(Order order, AddAdditionalDocumentRequest request)
    {
        var holderFiles = new List<HolderFile>();
        var filesToDelete = new List<Guid>();

        foreach (var file in request.Files)
        {
            var holderFile = new HolderFile()
            {
                Id = Guid.NewGuid(),
                Holder = order.Holder,
                FileName = file.Name,
                MimeType = file.ContentType,
                CreationDate = timeProvider.Now,
                Type = HolderFileTypes.AdditionalDoc.ToString()
            };

            await blobStorage.CopyAsync(BlobStorageFolders.Uploads, file.Id, BlobStorageFolders.HolderFiles, holderFile.Id);
            await dbContext.HolderFiles.AddAsync(holderFile);
            holderFiles.Add(holderFile);
            filesToDelete.Add(file.Id);
        }

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.HolderFileUploaded,
                order, $"Added holder files {string.Join(", ", holderFiles.Select(o => o.Id))}");

        await UpdateAndSaveOrderAsync(order);

        // Same post-save cleanup as in AddHolderFilesAsync: a deletion failure is logged and does
        // not fail the call.
        foreach (var ftd in filesToDelete)
        {
            try
            {
                await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.Uploads, ftd);
            }
            catch (Exception e)
            {
                logger.LogError(e, $"Failed to delete blob {ftd} from Uploads after adding holder file");
                // Ignoring exceptions deleting blobs
            }
        }
    }

    public async Task<SubmitPhotoResponse> UpdateHolderPhotoAsync(Order order, UploadHolderFileRequest photoFileRequest,
        User user, bool isPreValidation = false)
    {
        EnsureOrderDataIsEditable(order);

        // Geolocation is required only outside pre-validation and only when geolocation is enabled
        // in configuration.
        if (!isPreValidation && !geolocationConfig.Value.Disabled && photoFileRequest.Geolocation is null)
            throw new ApiException(ErrorCodes.HolderPhotoGeolocationRequired, "The holder photo geolocation is required");

        // Photo uploads are accepted only when the configured biometric collection type is Photo.
        if (orderConfig.Value.BiometricCollectionType != Melsano.AmpliaRegNg.Api.BiometricCollectionTypes.Photo)
            throw new ApiException(ErrorCodes.InvalidBiometricCollectionType,
                $"Received update holder photo without biometric collection type photo configured for order {order.Id}");

        ValidateLivenessSucceededOrBypassed(order);

        // Returns the id of the photo blob that was replaced, if any. That blob is deleted only
        // after everything else succeeds.
        var discardedPhotoId = await holderService.ReplaceHolderPhotoAsync(order.Holder, order.Number, photoFileRequest);

        order.SetCompletedValidationStep(OrderValidationSteps.BioFacial);

        if (isPreValidation)
            order.PreValidationPhotoCaptured = true;

        // Both notifications are computed before the save and enqueued after it, so nothing is
        // sent for an order change that was not persisted.
        var notification = GetEarlyKey2NotificationIfConfigured(order);
        var preValidationNotification = await addHolderPhotoEventsAndGetNotificationAsync(order, user, isPreValidation);

        await UpdateAndSaveOrderAsync(order);

        notification?.Enqueue(jobScheduler);
        preValidationNotification?.Enqueue(jobScheduler);

        // Validations are defined after the save, so they see the new photo and the BioFacial
        // step.
        await documentValidationService.DefineAndSaveOrderValidationsAsync(order, true);

        // Deletes the replaced photo blob and the consumed upload last. A failure here is not
        // caught and surfaces after the order is already saved.
        await discardReplacedPhotoBlobsAsync(discardedPhotoId, photoFileRequest.StorageId);

        return new();
    }

    private async Task<Notification?> addHolderPhotoEventsAndGetNotificationAsync(Order order, User user, bool isPreValidation)
    {
        // A normal upload records the event with the acting user and never triggers pre-validation
        // completion. A pre-validation capture records the event without an actor and then
        // re-checks completion.
        if (!isPreValidation)
        {
            entitiesRepository.AddEvent(user, EventTypes.HolderPhotoUploaded, order);
            return null;
        }

        entitiesRepository.AddEvent(null, EventTypes.PreValidationHolderPhotoCaptured, order);
        return await completePreValidationIfConcludedAsync(order);
    }

    /// <summary>
    /// Gives a notification only when this call actually completed pre-validation and the order has
    /// a validation agent assigned.
    /// </summary>
    private async Task<Notification?> completePreValidationIfConcludedAsync(Order order)
    {
        var transitioned = await tryCompletePreValidationAsync(order);

        if (!transitioned)
            return null;

        if (!order.ValidationAgentId.HasValue)
            return null;

        return createOrderNotification(order, NotificationTypes.OrderPendingValidationWithAgent,
            EventTypes.OrderPendingValidationWithAgentNotified);
    }

    // Inline pre-validation completion, driven by the completion of any data captured
    // in pre-validation. Re-checks all gates each time so it can safely be re-invoked
    // until all conditions are met.
    private async Task<bool> tryCompletePreValidationAsync(Order order)
    {
        // An order that already completed pre-validation returns false, so its event and webhooks
        // fire at most once per completion.
        if (order.CompletedValidationSteps?.Contains(OrderValidationSteps.PreValidation) ?? false)
            return false;

        if (!order.Holder.EmailAddressVerified)
            return false;

        // For example, with a verified email, a required photo that has been captured, and
        // document capture unavailable, every gate passes and the step completes.
        if (requiresPreValidationPhoto(order) && !isPreValidationHolderPhotoCaptured(order))
            return false;

        if (isPreValidationDocumentCaptureAvailable(order) && !order.PreValidationDocumentCaptured)
            return false;

        order.SetCompletedValidationStep(OrderValidationSteps.PreValidation);

        entitiesRepository.AddEvent(null, EventTypes.OrderPreValidationCompleted, order);

        // The SAF check webhook is sent only for CompanyLegalRepThroughParent orders.
        if (order.IssueType == IssueTypes.CompanyLegalRepThroughParent)
            await notifyCreatorAsync(order, WebhookEventTypes.OrderPendingSafCheck);

        // Its own gates may still suppress the video conference webhook, for example while SAF is
        // pending.
        await notifyVideoConferenceAllowedIfReadyAsync(order);

        return true;
    }


    /// <summary>
    /// Sends the SAF check webhook only if no webhook notification with that encoded type code was
    /// ever stored for this order. Calling it again is therefore harmless.
    /// </summary>
    private async Task notifyPreValidationCompletedIfNeverNotifiedAsync(Order order)
    {
        if (order.IssueType != IssueTypes.CompanyLegalRepThroughParent)
            return;

        if (order.CompletedValidationSteps?.Contains(OrderValidationSteps.PreValidation) != true)
            return;

        // Webhook types are stored as encoded codes, so the lookup compares against the code and
        // not the enum value.
        var typeCode = Melsano.Spa.Engine.EnumEncoding.GetCode(WebhookEventTypes.OrderPendingSafCheck);

        var everNotified = await dbContext.WebhookNotifications
            .AnyAsync(n => n.EntityId == order.Id && n.TypeCode == typeCode);

        if (everNotified)
            return;

        await notifyCreatorAsync(order, WebhookEventTypes.OrderPendingSafCheck);
    }

    /// <summary>
    /// Applies the same issue-type and pre-validation gates, and also waits while SAF is pending
    /// before video conference.
    /// </summary>
    private async Task notifyVideoConferenceAllowedIfReadyAsync(Order order)
    {
        if (order.IssueType != IssueTypes.CompanyLegalRepThroughParent)
            return;

        if (order.CompletedValidationSteps?.Contains(OrderValidationSteps.PreValidation) != true)
            return;

        if (isSafPendingBeforeVideoConference(order))
            return;

        await notifyCreatorAsync(order, WebhookEventTypes.OrderAllowedVideoConference);
    }

    private async Task notifyCreatorAsync(Order order, WebhookEventTypes type)
    {
        // Orders without a creator produce no webhook.
        if (order.CreatorId.HasValue)
            await webhookService.CreatePendingNotificationIfRequiredAsync(order.CreatorId.Value, type, order.Id);
    }

    /// <summary>
    /// Each deletion runs only when its id is present. The two deletions are independent, but an
    /// exception in the first one skips the second.
    /// </summary>
    private async Task discardReplacedPhotoBlobsAsync(Guid? discardedPhotoId, Guid? consumedUploadId)
    {
        if (discardedPhotoId.HasValue)
            await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.HolderFiles, discardedPhotoId.Value);

        if (consumedUploadId.HasValue)
            await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.Uploads, consumedUploadId.Value);
    }

    /// <summary>
    /// Orders with an Amplia certificate are approved remotely and move to CertificateIssued with
    /// no holder notification. Other orders get issue key 2 if it is missing, a holder
    /// notification, and the Approved status. Both paths set the approval date. The returned pair
    /// is left for the caller to enqueue.
    /// </summary>
    private async Task<(Notification?, Notification?)> setOrderApprovedAndGetNotificationAsync(Order order,
        OrderStatusTransitionDescDto? transitionDesc = null)
    {
        Notification? holderNotification = null;

        if (order.AmpliaCertificateId.HasValue)
        {
            // The remote approval runs before the status change, so if it throws, the status is
            // not changed.
            await ampliaService.ApproveCertificateAsync(order.AmpliaCertificateId.Value);
            await SetStatusAsync(order, OrderStatus.CertificateIssued, transitionDesc: transitionDesc);
        }
        else
        {
            if (string.IsNullOrEmpty(order.ProtectedIssueKey2))
            {
                var issueKey = issueKeyGenerator.Generate();
                order.SetIssueKey2(dataProtectionProvider, issueKey);
            }

            holderNotification = createOrderNotification(order, NotificationTypes.OrderApproved, EventTypes.OrderApprovedHolderNotification);

            await SetStatusAsync(order, OrderStatus.Approved, transitionDesc: transitionDesc);
        }

        order.ApprovalDate = timeProvider.Now;

        Notification? agentNotification = null;
        if (order.ValidationAgentId.HasValue)
        {
            agentNotification = createOrderNotification(order, NotificationTypes.OrderPendingGeneration, EventTypes.OrderPendingGenerationNotified);
        }

        return (holderNotification, agentNotification);
    }

    public async Task OpenOrderPendecyAsync(Order order, User user, OrderPendencyRequest request)
    {
        validateConfirmationOrderAction(order, user);

        // Validation errors are collected and then raised together by EnsureValidModel before any
        // state changes.
        if (request.Reason == OrderPendencyReasons.Other && string.IsNullOrEmpty(request.ReasonDesc))
            business.AddModelError("ReasonDesc", "The reason description is required");

        // The allowed reasons depend on whether SAF is enabled.
        if (!orderConfig.Value.PendencyReasonsList(safConfig.Value.Enabled).Contains(request.Reason))
            business.AddModelError("Reason", "Invalid reason");

        business.EnsureValidModel();

        await openOrderPendencyAsync(order, request.Reason, request.ReasonDesc, request.Description);
    }

    public async Task ForceOrderPendencyAsync(Order order, OrderPendencyRequest request)
    {
        // Forcing a pendency skips the confirmation-action check but is allowed only from
        // WaitingResources. It also records a different event type.
        if (order.Status != OrderStatus.WaitingResources)
            throw new ApiException(ErrorCodes.CannotOpenPendencyOnCurrentStatus,
                "Order must be in WaitingResources status");

        if (request.Reason == OrderPendencyReasons.Other && string.IsNullOrEmpty(request.ReasonDesc))
            business.AddModelError("ReasonDesc", "The reason description is required");

        if (!orderConfig.Value.PendencyReasonsList(safConfig.Value.Enabled).Contains(request.Reason))
            business.AddModelError("Reason", "Invalid reason");

        business.EnsureValidModel();

        await openOrderPendencyAsync(order, request.Reason, request.ReasonDesc, request.Description, EventTypes.OrderForcePendencyExecuted);
    }

    private async Task openOrderPendencyAsync(Order order, OrderPendencyReasons reason, string reasonDesc, string description,
        EventTypes eventType = EventTypes.OrderPendencyRequested)
    {
        await SetStatusAsync(order, OrderStatus.WithPendency, transitionDesc: new()
        {
            Description = description,
            PendencyReason = reason,
            ReasonDesc = reasonDesc
        });

        // Clearing the confirmation agent means confirmation has to be assigned again after the
        // pendency.
        order.WasEverPending = true;
        order.ConfirmationAgentId = null;

        // The dossier id is captured before it is cleared so that its blob can be deleted after
        // the save.
        var dossierToDelete = order.DossierStorageId;

        if (order.DossierStorageId != null)
        {
            order.DossierStorageId = null;
            order.RemoveCompletedValidationStep(OrderValidationSteps.CreateDossier);
        }

        // A fraud pendency clears the suspected flag and its validation step, so suspicion is
        // evaluated again.
        if (reason == OrderPendencyReasons.FraudAndForgery)
        {
            order.Suspected = false;
            order.RemoveCompletedValidationStep(OrderValidationSteps.SuspectedValidation);
        }

        // A liveness pendency resets either face authentication or all liveness state, depending
        // on the order. In both cases it removes the LivenessDone step.
        if (reason == OrderPendencyReasons.LivenessNotDone)
        {
            if (order.RequiresVideoConferenceFaceAuthentication)
            {
                resetFaceAuthentication(order);
            }
            else
            {
                order.LivenessSucceeded = false;
                order.LivenessBypassed = false;
                order.LivenessSessionId = null;
                order.LivenessLastAttemptId = null;
                order.LivenessLastImageStorageId = null;
            }

            order.RemoveCompletedValidationStep(OrderValidationSteps.LivenessDone);
        }

        // ReasonDesc is kept in the event data only for the Other reason.
        var eventData = new EventData()
        {
            OrderPendencyReason = reason,
            ReasonDesc = reason == OrderPendencyReasons.Other ? reasonDesc : null
        };

        entitiesRepository.AddEvent(requestContext.Agent, eventType, order, description, eventData);

        var notification = createOrderNotification(order, NotificationTypes.OrderWithPendency, EventTypes.OrderPendencyNotified);

        await UpdateAndSaveOrderAsync(order);

        // Enqueued only after the order is saved.
        notification.Enqueue(jobScheduler);

        if (dossierToDelete.HasValue)
        {
            // Uses DeleteAsync, not DeleteIfExistsAsync, after the save. A failure here throws
            // even though the pendency is already persisted.
            await blobStorage.DeleteAsync(BlobStorageFolders.OrderDossier, dossierToDelete.Value);
        }
    }
}
