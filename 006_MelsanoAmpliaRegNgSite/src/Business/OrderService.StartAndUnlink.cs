/*
 * Lets agents claim and release orders for video-identification validation and for confirmation,
 * change an order's issue type during validation, archive orders, and update holder data. Each
 * mutating method first checks the order's status and agent ids, then changes the entity, moves
 * the status through SetStatusAsync, records an event with entitiesRepository.AddEvent, and
 * persists everything through UpdateAndSaveOrderAsync. The start methods report expected refusals
 * as failure values in their responses. The unlink, issue-type, archive and holder-update methods
 * throw ApiException instead. The queue variants hand order selection to orderQueue or
 * orderValidationQueue, passing this service and the repository so the queue can claim the chosen
 * order.
 */
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;
using UpdateOrderHolderTypes = Melsano.AmpliaRegNg.Site.Classes.UpdateOrderHolderTypes;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;
using OrderStatus = Melsano.AmpliaRegNg.Api.OrderStatus;

namespace Melsano.AmpliaRegNg.Site.Business;

public partial class OrderService : IOrderService
{
    /// <summary>
    /// Claims a video-identification order for the given user. The guards run in this order: issue
    /// type, a different agent already assigned, then Pending status. A response with no Failure
    /// set means success.
    /// </summary>
    public async Task<StartVideoIdentificationValidationResponse> StartVideoIdentificationValidationAsync(Order order, User user)
    {
        if (order.IssueType != IssueTypes.VideoIdentification) {
            return new StartVideoIdentificationValidationResponse() { 
                Failure = StartVideoIdentificationValidationFailure.CannotStartValidationForIssueType
            };
        }

        // If there is already an agent beginning the validation return failure
        if (order.ValidationAgentId != null && order.ValidationAgentId != user.Id)
        {
            return new StartVideoIdentificationValidationResponse
            {
                Failure = StartVideoIdentificationValidationFailure.OrderIsAlreadyBeingValidated
            };
        }

        // The same agent starting again passes the agent guard above, but still fails here once
        // the order has left Pending.
        if (order.Status != OrderStatus.Pending) {
            return new StartVideoIdentificationValidationResponse { 
                Failure = StartVideoIdentificationValidationFailure.OrderIsNotPending 
            };
        }

        // Runs only after every check that yields a response value has passed.
        validateCanUpdateOrder(order, user.Id);

        order.ValidationAgent = user;

        // Moves the order from Pending to OnValidation. The status, the agent and the event below
        // are saved together by UpdateAndSaveOrderAsync.
        await this.SetStatusAsync(order, OrderStatus.OnValidation);

        // OrderFromQueue false marks this as a direct start, not a pick made through
        // StartValidationFromQueueAsync.
        entitiesRepository.AddEvent(user, EventTypes.StartVideoIdentificationValidation, order,
            data: new EventData { OrderFromQueue = false });

        try
        {
            // EF Core raises DbUpdateConcurrencyException when the row changed after it was
            // loaded, for example when another agent's claim was saved first. That case is
            // returned as a failure value instead of propagating.
            await this.UpdateAndSaveOrderAsync(order);
        }
        catch (DbUpdateConcurrencyException)
        {
            return new StartVideoIdentificationValidationResponse
            {
                Failure = StartVideoIdentificationValidationFailure.OrderIsAlreadyBeingValidated
            };
        }

        return new StartVideoIdentificationValidationResponse();
    }

    /// <summary>
    /// The response starts as successful, and the else-if chain records only the first failing
    /// rule. For example, an Approved order whose validation agent is this user, with
    /// AllowSameValidationAndConfirmationAgent off, gets ValidationAgentsConflict even if its
    /// MaxConfirmationDate has also passed.
    /// </summary>
    public async Task<StartOrderConfirmationResponse> StartConfirmationAsync(Order order, User user)
    {
        var response = new StartOrderConfirmationResponse() { Success = true };

        // Here a null order becomes an OrderNotFound failure instead of being dereferenced.
        if (order == null)
        {
            response.Success = false;
            response.Failure = StartOrderConfirmationFailure.OrderNotFound;
        }
        else if (order.Status != OrderStatus.Approved && order.Status != OrderStatus.PendingConfirmation)
        {
            response.Success = false;
            response.Failure = StartOrderConfirmationFailure.NotExpectingConfirmation;
        }
        else if (!orderConfig.Value.AllowSameValidationAndConfirmationAgent
                 && order.ValidationAgentId != null
                 && order.ValidationAgentId == user.Id)
        {
            response.Success = false;
            response.Failure = StartOrderConfirmationFailure.ValidationAgentsConflict;
        }
        else if (order.ConfirmationAgentId != null && order.ConfirmationAgentId != user.Id)
        {
            response.Success = false;
            response.Failure = StartOrderConfirmationFailure.OrderIsAlreadyBeingConfirmed;
        }
        else if (order.MaxConfirmationDate != null && timeProvider.Now > order.MaxConfirmationDate)
        {
            response.Success = false;
            response.Failure = StartOrderConfirmationFailure.MaxConfirmationDateExpired;
        }
        if (!response.Success)
        {
            return response;
        }

        // Reached only when no failure was recorded, so the checks above always run before this
        // call.
        validateCanUpdateOrder(order, user.Id);

        order.ConfirmationAgent = user;
        // Both the navigation property and the foreign key are set to this user.
        order.ConfirmationAgentId = user.Id;

        // An Approved order becomes PendingConfirmation. An order already in PendingConfirmation,
        // restarted by its own agent, keeps that status.
        await this.SetStatusAsync(order, OrderStatus.PendingConfirmation);

        entitiesRepository.AddEvent(user, EventTypes.StartOrderConfirmation, order, data: new EventData { OrderFromQueue = false });

        try
        {
            await this.UpdateAndSaveOrderAsync(order);
        }
        catch (DbUpdateConcurrencyException)
        {
            // A concurrent save is reported as the order being confirmed by someone else, and the
            // response object built above is reused.
            response.Success = false;
            response.Failure = StartOrderConfirmationFailure.OrderIsAlreadyBeingConfirmed;
        }

        return response;
    }

    public async Task<StartOrderConfirmationFromQueueResponse> StartConfirmationFromQueueAsync(User user, Authority authority = null)
    {
        // The queue chooses and claims the order. A null result is the only case reported as a
        // failure, and authority is passed through unchanged.
        var order = await orderQueue.StartConfirmationFromQueueAsync(user, this, entitiesRepository, authority);
        if (order == null)
        {
            return new StartOrderConfirmationFromQueueResponse() {Success = false, Failure = StartOrderConfirmationFromQueueFailure.OrderNotFound};
        }
        return new StartOrderConfirmationFromQueueResponse()
        {
            Success = true,
            OrderNumber = order.Number
        };
    }

    public async Task<StartVideoIdentificationValidationFromQueueResponse> StartValidationFromQueueAsync(User user, Authority authority = null)
    {
        // This response type has no Success flag, so only an unset Failure together with an
        // OrderNumber signals success.
        var order = await orderValidationQueue.StartValidationFromQueueAsync(user, this, entitiesRepository, authority);
        if (order == null)
        {
            return new StartVideoIdentificationValidationFromQueueResponse() { 
                Failure = StartVideoIdentificationValidationFromQueueFailure.OrderNotFound
            };
        }
        return new StartVideoIdentificationValidationFromQueueResponse
        {
            OrderNumber = order.Number
        };
    }

    /// <summary>
    /// Reverses a confirmation start. It clears ConfirmationAgentId and puts the order back to
    /// Approved, whether the confirmation began from Approved or from PendingConfirmation.
    /// </summary>
    public async Task UnlinkConfirmationAsync(Order order, UnlinkAgentRequest request)
    {
        if (order.Status != OrderStatus.PendingConfirmation)
        {
            throw new ApiException(ErrorCodes.OrderIsNotInValidation, $"Order {order.Number} is not in confirmation");
        }
        if (!order.ConfirmationAgentId.HasValue)
        {
            throw new ApiException(ErrorCodes.NoConfirmationAgent, $"Order {order.Number} does not have confirmation agent");
        }
        // Force lets the calling agent release an order held by a different agent. request.Reason
        // is stored with the event.
        if (order.ConfirmationAgentId != requestContext.Agent.Id && !request.Force)
        {
            throw new ApiException(ErrorCodes.TryingToUnlinkConfirmationOfAnotherAgent, $"Order {order.Number} is in confirmation by another agent");
        }

        order.ConfirmationAgentId = null;

        await this.SetStatusAsync(order, OrderStatus.Approved);

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.UnlinkOrderConfirmationAgent, order, request.Reason);

        await this.UpdateAndSaveOrderAsync(order);
    }

    /// <summary>
    /// Reverses a validation start. It accepts OnValidation or PendingLivenessValidation, clears
    /// ValidationAgentId and returns the order to Pending.
    /// </summary>
    public async Task UnlinkValidationAsync(Order order, UnlinkAgentRequest request)
    {
        if (order.Status != OrderStatus.OnValidation && order.Status != OrderStatus.PendingLivenessValidation)
        {
            throw new ApiException(ErrorCodes.OrderIsNotInValidation, $"Order {order.Number} is not in validation");
        }
        if (!order.ValidationAgentId.HasValue)
        {
            throw new ApiException(ErrorCodes.NoValidationAgent, $"Order {order.Number} does not have validation agent");
        }
        if (order.ValidationAgentId != requestContext.Agent.Id && !request.Force)
        {
            throw new ApiException(ErrorCodes.TryingToUnlinkValidationOfAnotherAgent, $"Order {order.Number} is in validation by another agent");
        }

        order.ValidationAgentId = null;

        await this.SetStatusAsync(order, OrderStatus.Pending);

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.UnlinkOrderValidationAgent, order, request.Reason);

        // If the registration authority was replaced, the original one is restored. For example,
        // original 7 and current 12 leave RegistrationAuthorityId at 7,
        // OriginalRegistrationAuthorityId null, and an event text of "From: 12".
        if (order.OriginalRegistrationAuthorityId != null)
        {
            // Despite its name, this holds the current authority id, which is about to be
            // overwritten, so it can go into the event text.
            var originalRegistrationAuthorityId = order.RegistrationAuthorityId;

            order.RegistrationAuthorityId = order.OriginalRegistrationAuthorityId.Value;
            order.OriginalRegistrationAuthorityId = null;
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.UnlinkOrderValidationResetOriginalRegistrationAuthorityId, order, $"From: {originalRegistrationAuthorityId}");
        }

        await this.UpdateAndSaveOrderAsync(order);
    }

    /// <summary>
    /// Switches an order between Normal and VideoConference while its current agent is validating
    /// it. After the guards, it records the original type, clears liveness, face and
    /// remote-validation results and the pre-validation and video steps, sends notifications when
    /// no pre-validation photo is needed, saves, and only then may reset pre-validation biometrics.
    /// </summary>
    public async Task ChangeIssueTypeAsync(Order order, ChangeIssueTypeRequest request)
    {
        if (!orderConfig.Value.AllowVideoConferenceIssueTypeChange)
        {
            throw new ApiException(ErrorCodes.IssueTypeChangeNotEnabled, "Issue type change is not enabled");
        }
        // Only orders in validation can have their issue type changed
        if (order.Status != OrderStatus.OnValidation)
        {
            throw new ApiException(ErrorCodes.OrderIsNotInValidation, $"Order {order.Number} is not in validation");
        }
        // In order to change its issue type, an order must be in validation by the current agent
        if (order.ValidationAgentId != requestContext.Agent.Id)
        {
            // Reuses the unlink error code for an order held by another agent, or by no agent.
            throw new ApiException(ErrorCodes.TryingToUnlinkValidationOfAnotherAgent,
                $"Order {order.Number} is not in validation by the current agent");
        }
        // An order that has been pending cannot have its issue type changed
        if (order.WasEverPending)
        {
            throw new ApiException(ErrorCodes.IssueTypeChangeNotEnabled, $"Order {order.Number} has already been pending thus its issue type cannot be changed");
        }
        if (!order.CanChangeIssueType) {
            throw new ApiException(ErrorCodes.IssueTypeCannotBeChanged, $"Order {order.Number} was not created as {IssueTypes.VideoConference} thus its issue type cannot be changed");
        }

        // Validates target issue type
        var targetIssueType = request.IssueType;
        // Example: a Normal order may only target VideoConference. Targeting Normal again, or any
        // other type such as VideoIdentification, throws.
        if ((targetIssueType != IssueTypes.Normal && targetIssueType != IssueTypes.VideoConference) || targetIssueType == order.IssueType)
        {
            throw new ApiException(ErrorCodes.IssueTypeCannotBeChanged, $"Order {order.Number} with issue type {order.IssueType} cannot be changed to {targetIssueType}");
        }
        // Validates certificate type and Jitsi config
        if (targetIssueType == IssueTypes.VideoConference)
        {
            if (!order.Type.AllowVideoConference)
            {
                throw new ApiException(ErrorCodes.IssueTypeCannotBeChangedCertificateTypeDoesNotAllowVideoConference, $"Certificate type {order.Type.Name} ({order.Type.Id}) does not allow video conference");
            }
            if (!jitsiConfig.Value.IsConfigured())
            {
                throw new ApiException(ErrorCodes.IssueTypeCannotBeChangedVideoConferenceNotConfigured, "Video conference is not configured");
            }
        }

        // Kept so the event text can show both the old and the new issue type.
        var previousIssueType = order.IssueType;

        // Tracks original issue type, only if it was not yet changed
        order.OriginalIssueType ??= previousIssueType;

        // Changes order issue type
        order.IssueType = targetIssueType;

        // Leaving video conference drops the active conference reference before trying to complete
        // pre-validation.
        if (targetIssueType == IssueTypes.Normal)
        {
            order.ActiveVideoConferenceId = null;
            order.ActiveVideoConference = null;
            await tryCompletePreValidationAsync(order);
        }
        
        // Resets liveness validations, if any
        order.LivenessSessionId = null;
        // Liveness results are cleared for both directions of the change.
        order.LivenessSucceeded = false;
        order.LivenessBypassed = false;
        order.LivenessDate = null;
        order.LivenessLastAttemptId = null;
        order.LivenessLastImageStorageId = null;

        // Reset remote validations
        resetFaceAuthentication(order);
        // Brazil orders also carry NorletraPSBio status, which is reset along with the other remote
        // validations.
        if (order is BrazilOrder brazilOrder)
        {
            await ResetNorletraPSBioStatusAsync(brazilOrder, false);
        }

        // Resets pre-validation status to pending (if was already approved)
        order.RemoveCompletedValidationStep(OrderValidationSteps.PreValidationPhoto);
        // Removing these steps means photo checks and document scanning must be completed again
        // under the new issue type.
        order.RemoveCompletedValidationStep(OrderValidationSteps.PreValidationPhotoIsValid);
        order.RemoveCompletedValidationStep(OrderValidationSteps.PreValidationDocumentScan);

        // The video-session and document-verification steps are removed as well, so none of them
        // carry over to the new issue type.
        order.RemoveCompletedValidationStep(OrderValidationSteps.JitsiMeet);
        order.RemoveCompletedValidationStep(OrderValidationSteps.OnAir);
        order.RemoveCompletedValidationStep(OrderValidationSteps.VerifyDocument);

        // Notifications are sent only when the order, under its new issue type, needs no
        // pre-validation photo.
        if (!requiresPreValidationPhoto(order))
        {
            await notifyPreValidationCompletedIfNeverNotifiedAsync(order);
            await notifyVideoConferenceAllowedIfReadyAsync(order);
        }

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.ChangeOrderIssueTypeInValidationSuccess, order,
            $"From: {previousIssueType}, To: {targetIssueType}");
        // Persists the issue-type change before the follow-up below. If that follow-up fails, the
        // change is already saved.
        await this.UpdateAndSaveOrderAsync(order);

        // This check uses the order's own rule with the current SAF, holder-email-validation and
        // biometric-collection settings.
        if (order.RequiresPreValidationPhoto(safConfig.Value.Enabled, orderConfig.Value.HolderEmailValidationEnabled, orderConfig.Value.BiometricCollectionType)) {
            await ResetPreValidationBiometricsAsync(order, false);
        }
    }

    /// <summary>
    /// Archiving depends on time through timeProvider. Both refusals use the same error code and
    /// differ only in the message.
    /// </summary>
    public async Task ArchiveAsync(Order order)
    {
        if (!order.CanArchive(timeProvider))
        {
            throw new ApiException(ErrorCodes.OrderCannotBeArchived, "Order cannot be archived");
        }
        if (order.IsArchived)
        {
            throw new ApiException(ErrorCodes.OrderCannotBeArchived, "Order is already archived");
        }

        order.IsArchived = true;

        await this.UpdateAndSaveOrderAsync(order);
    }

    /// <summary>
    /// updateOrderHolderType sets the required status and whether parameters are validated.
    /// Validation needs OnValidation or PendingLivenessValidation, validates, and marks
    /// HolderInformation complete. Prefill needs Pending and skips validation.
    /// PreVideoIdentification needs ApprovedPendingVideoIdentification and validates. All three
    /// then share the update, fill and save steps.
    /// </summary>
    public async Task UpdateOrderHolderAsync<TParams>(CertificateFormats format, Order order,
        UpdateHolderInformationRequest<TParams> request, UpdateOrderHolderTypes updateOrderHolderType)
        where TParams : UpdateHolderInformationParameters
    {
        switch (updateOrderHolderType)
        {
            case UpdateOrderHolderTypes.Validation:
                if (order.Status != OrderStatus.OnValidation && order.Status != OrderStatus.PendingLivenessValidation)
                {
                    throw new ApiException(ErrorCodes.OrderIsNotInValidation, $"Order {order.Id} is not in validation and cannot be changed by this API");
                }
                // The format-specific validator reports into business, which is checked before any
                // holder field is written.
                certificateFormatServiceProvider.GetService(format).ValidateHolderParameters(order, request.Parameters, business);
                business.EnsureValidModel();
                // Mark validation step as complete
                order.SetCompletedValidationStep(OrderValidationSteps.HolderInformation);
                break;

            case UpdateOrderHolderTypes.Prefill:
                // Prefill is allowed only before any process on the order has started, so the
                // parameters are written without format validation.
                if (order.Status != OrderStatus.Pending)
                {
                    throw new ApiException(ErrorCodes.OrderTaskWasAlreadyStarted, $"Order {order.Id} has already initialized it's process and cannot be changed by this API");
                }
                break;

            case UpdateOrderHolderTypes.PreVideoIdentification:
                if (order.Status != OrderStatus.ApprovedPendingVideoIdentification)
                {
                    throw new ApiException(ErrorCodes.OrderIsNotInValidation, $"Order {order.Id} is not waiting video identification and cannot be changed by this API");
                }
                certificateFormatServiceProvider.GetService(format).ValidateHolderParameters(order, request.Parameters, business);
                business.EnsureValidModel();
                break;

            default:
                // Any value outside the three cases is rejected before anything is changed.
                throw new ArgumentException("Invalid update order holder type");
        }

        // When Parameters is null, the format-specific update is skipped, but the customer account
        // and contacts are still filled and the holder is still marked as changed.
        if (request.Parameters != null)
        {
            certificateFormatServiceProvider.GetService(format).UpdateHolderParameters(order.Holder, request.Parameters);
        }

        await fillCustomerAccountAsync(order, request.CustomerAccountId);
        await fillContactsAsync(order, request.Contact);

        // Both flags are set on every path that reaches this point.
        order.Holder.IsPristine = false;
        order.HasChangesAfterDossierSignature = true;

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.UpdateOrderHolderSuccess, order);
        await this.UpdateAndSaveOrderAsync(order);
    }

    /// <summary>
    /// Runs UpdateOrderHolderAsync and turns three customer-account error codes into failure
    /// values. Every other ApiException is rethrown with `throw;`, which keeps its stack trace.
    /// </summary>
    public async Task<UpdateOrderHolderFailableResponse> UpdateOrderHolderFailableAsync<TParams>(
        CertificateFormats format, Order order, 
        UpdateHolderInformationRequest<TParams> request, UpdateOrderHolderTypes updateOrderHolderType)
        where TParams : UpdateHolderInformationParameters
    {
        try {
            await UpdateOrderHolderAsync(format, order, request, updateOrderHolderType);
            return new UpdateOrderHolderFailableResponse();
        }
        catch (ApiException ex)
        {
            // The cast to a nullable enum lets the default arm return null, so null means the
            // error code is not one that maps to a failure.
            var updateFailure = ex.ErrorCode switch
            {
                ErrorCodes.OrderCustomerAccountNotFound =>
                    UpdateOrderHolderFailures.CustomerAccountNotFound,
                ErrorCodes.InvalidCustomerAccount =>
                    UpdateOrderHolderFailures.InvalidCustomerAccount,
                ErrorCodes.CannotUseCustomerAccount =>
                    UpdateOrderHolderFailures.CannotUseCustomerAccount,
                _ => (UpdateOrderHolderFailures?)null
            };
            // Only a null mapping is rethrown, so the three customer-account codes are the only
            // errors the caller gets as a response.
            if (updateFailure == null) {
                throw;
            }
            return new UpdateOrderHolderFailableResponse() { Failure = updateFailure };
        }
    }

    public async Task IssuerUpdateOrderHolderAsync<TParams>(CertificateFormats format, Order order,
        UpdateHolderInformationRequest<TParams> request)
        where TParams : UpdateHolderInformationParameters
    {
        // The issuer may edit only orders waiting for video identification.
        if (order.Status != OrderStatus.ApprovedPendingVideoIdentification)
        {
            throw new ApiException(ErrorCodes.OrderTaskWasAlreadyStarted, $"Cannot update order {order.Id} with status {order.Status}");
        }
        // Any customer account id is rejected here, since this path never fills a customer
        // account.
        if (request.CustomerAccountId != null)
        {
            throw new ApiException(ErrorCodes.CannotSetCustomerAccountAfterOrderIsApproved,
                $"Invalid moment to set customer account for order {order.Id}");
        }

        // Validation and the parameter update always run here. Unlike UpdateOrderHolderAsync,
        // there is no null check on Parameters, and HasChangesAfterDossierSignature is not set.
        certificateFormatServiceProvider.GetService(format).ValidateHolderParameters(order, request.Parameters, business);
        business.EnsureValidModel();

        certificateFormatServiceProvider.GetService(format).UpdateHolderParameters(order.Holder, request.Parameters);

        await fillContactsAsync(order, request.Contact);
        order.Holder.IsPristine = false;

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.IssuerUpdateOrderHolderSuccess, order);
        await this.UpdateAndSaveOrderAsync(order);
    }
}
