/*
 * Runs the agent's validation signatures on an order and then routes the order according to which
 * of its resources are still outstanding. StartValidationSignaturesAsync generates the dossier,
 * and the validation agreement when the order has no AmpliaCertificateId, into temporary blob
 * storage. It starts the PDF signatures and returns a session token holding the transfer-data ids.
 * CompleteValidationSignaturesAsync reads those ids back from the session, finishes the signatures
 * and hands the order to processOrderResourcesAsync, which moves it to WaitingResources,
 * WaitingConfirmation or approval, in that order of precedence. OnResourceCompletedAsync reruns
 * that routing when a resource arrives, and validateConfirmationSignatures gates the later
 * confirmation signatures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.DocumentGeneration;
using Melsano.Audit.Client;
using Melsano.Amplia.Api;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.EmailSender;
using Melsano.Commons.SmsSender;
using Melsano.Pki;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NorletraPSBioApiTypes = Melsano.AmpliaRegNg.Api.NorletraPSBio.NorletraPSBioOperationTypes;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;
using OrderStatus = Melsano.AmpliaRegNg.Api.OrderStatus;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public partial class OrderService : IOrderService
    {
        /// <summary>
        /// Maps the order's key media to the Amplia key media; StoreCloud and StoreHsm both become
        /// Hsm, and any other value throws NotImplementedException.
        /// </summary>
        private Melsano.Amplia.Api.KeyMedia mapKeyMedia(Melsano.AmpliaRegNg.Api.KeyMediaTypes keyMedia)
        {
            switch (keyMedia)
            {
                case Melsano.AmpliaRegNg.Api.KeyMediaTypes.StoreSoft:
                    return Melsano.Amplia.Api.KeyMedia.Software;
                case Melsano.AmpliaRegNg.Api.KeyMediaTypes.StoreHard:
                    return Melsano.Amplia.Api.KeyMedia.Hardware;
                case Melsano.AmpliaRegNg.Api.KeyMediaTypes.StoreHsm:
                    return Melsano.Amplia.Api.KeyMedia.Hsm;
                case Melsano.AmpliaRegNg.Api.KeyMediaTypes.StoreCloud:
                    return Melsano.Amplia.Api.KeyMedia.Hsm;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns if all validation steps are completed, except the agreement ones (<see cref="OrderValidationSteps.AgreementSignature"/> and <see cref="OrderValidationSteps.AgreementApprovalAndPaymentProof"/>).
        /// All validation steps in <see cref="Order.RequiredValidationSteps"/> are considered to be executed.
        /// </summary>
        private bool allStepsBeforeAgreementCompleted(Order order)
        {
            // The required list depends on whether SAF is enabled and whether holder email
            // validation is configured, so toggling either setting changes what counts as
            // complete.
            var requiredValidationSteps = order.RequiredValidationSteps(safConfig.Value.Enabled, orderConfig.Value.HolderEmailValidationEnabled);
            // Except is a set difference, so the result holds each still-pending step once; if
            // nothing is pending, All below returns true.
            var steps = requiredValidationSteps
                .Except(order.CompletedValidationSteps); // Order validation steps to complete before agreement

            // Recurrence orders may still have temporary-certificate, document validation, PBS and
            // holder email steps pending; for example, pending {DocumentValidation,
            // AgreementSignature} gives true here but false for other issue types.
            if (order.IssueType == IssueTypes.Recurrence)
            {
                return steps.All(s =>
                    s == OrderValidationSteps.AgreementSignature ||
                    s == OrderValidationSteps.AgreementApprovalAndPaymentProof ||
                    s == OrderValidationSteps.TemporaryCertificateIssuance ||
                    s == OrderValidationSteps.TemporaryCertificateActivation ||
                    s == OrderValidationSteps.DocumentValidation ||
                    s == OrderValidationSteps.PBS ||
                    s == OrderValidationSteps.HolderEmailValidation
                );
            }

            return steps.All(s =>
                s == OrderValidationSteps.AgreementSignature ||
                s == OrderValidationSteps.AgreementApprovalAndPaymentProof
            );
        }

        /// <summary>
        /// Shared precondition of starting and completing validation signatures: the order must be
        /// Decided or DecidedPendingAgreement and must already list AgreementSignature among its
        /// completed steps.
        /// </summary>
        private void validateValidationSignatures(Order order)
        {
            if (order.Status != OrderStatus.Decided && order.Status != OrderStatus.DecidedPendingAgreement)
            {
                throw new ApiException(
                    ErrorCodes.OrderIsInWrongValidationStatus,
                    $"Cannot start validation signature of order {order.Id} with status {order.Status} as validation"
                );
            }

            if (!order.CompletedValidationSteps.Contains(OrderValidationSteps.AgreementSignature))
            {
                throw new ApiException(
                    ErrorCodes.OrderWaitingResourcesInWrongValidationStatus,
                    $"Cannot start validation signature of order {order.Id} with incompleted validation step " +
                    $"{OrderValidationSteps.AgreementSignature}"
                );
            }
        }

        /// <inheritdoc />
        public async Task<StartValidationSignaturesResponse> StartValidationSignaturesAsync(
            Order order,
            StartValidationSignaturesRequest request,
            User user
        )
        {
            // Checked again on completion as well, so a status change between start and complete
            // makes the completion throw.
            validateValidationSignatures(order);

            // Generate dossier
            var dossierId = await generateDossierToTempAsync(order);

            // The dossier is written to Temp, then reopened for reading; startPdfSignatureAsync
            // returns the hash the agent signs and the transfer-data id needed later to finish the
            // PDF.
            Pki.DigestAlgorithmAndValue dossierToSignHash;
            Guid dossierTransferDataId;
            using (var dossier = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, dossierId))
            {
                (dossierToSignHash, dossierTransferDataId) = await startPdfSignatureAsync(
                    request.AgentCertificate,
                    dossier,
                    requestContext.GetUserAgent().Identifier
                );
            }

            // Generate agreement, if necessary
            Pki.DigestAlgorithmAndValue agreementToSignHash = null;
            Guid? agreementId = null;
            Guid? agreementTransferDataId = null;
            // The agreement is only produced for orders without an Amplia certificate; otherwise
            // the agreement ids stay null and so does AgreementToSign in the response.
            if (order.AmpliaCertificateId == null)
            {
                agreementId = Guid.NewGuid();
                // The write stream and the culture context are disposed before the agreement is
                // reopened for reading, and the document text is generated in the default culture.
                using (var dossier = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, agreementId.Value))
                using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
                {
                    await documentGenerator.GenerateValidationAgreementAsync(order, dossier);
                }

                using (var dossier = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, agreementId.Value))
                {
                    (agreementToSignHash, agreementTransferDataId) = await startPdfSignatureAsync(
                        request.AgentCertificate,
                        dossier,
                        requestContext.GetUserAgent().Identifier
                    );
                }
            }

            // Store session
            string state = apiSessionProvider.CreateValidationSignaturesSession(
                order.Number,
                agreementTransferDataId,
                dossierTransferDataId).token;

            // Commits whatever dbContext is tracking before the token is returned.
            await dbContext.SaveChangesAsync();

            // agreementId.Value is only read under the same AmpliaCertificateId == null condition
            // that assigned it above.
            return new()
            {
                AgreementToSign = order.AmpliaCertificateId == null ? getPendingAgreementToSign(
                    agreementId.Value,
                    mc.ToModel(agreementToSignHash)) : null,
                DossierToSign = getPendingDossierToSign(
                    dossierId,
                    mc.ToModel(dossierToSignHash)),
                State = state
            };
        }

        /// <inheritdoc />
        public async Task<CompleteValidationSignaturesResponse> CompleteValidationSignaturesAsync(
            Order order,
            ValidationSignaturesSession session,
            CompleteValidationSignaturesRequest request
        )
        {
            validateValidationSignatures(order);
            OrderStatusTransitionDescDto transitionDescDto;
            // An order without a certificate must have an agreement transfer id in its session; a
            // session started while the order had a certificate cannot complete once the id is
            // gone.
            if (order.AmpliaCertificateId == null && session.AgreementTransferDataId == null)
            {
                throw new ApiException(ErrorCodes.OperationNotValid, "Invalid state");
            }

            // Recurrence orders need an active videoconference before the signatures can be
            // completed.
            if (order.IssueType == IssueTypes.Recurrence && order.ActiveVideoConference == null)
            {
                throw new ApiException(
                    ErrorCodes.OrderRequiresVideoConferenceToCompleteValidationSignatures,
                    $"Cannot complete validation signatures of order {order.Id} with issue type {order.IssueType} " +
                    "because it does not have a videoconference"
                );
            }

            // Captured now to compare against ValidationAgentId when building the response.
            var user = requestContext.GetUserAgent();

            // Finalize validation signature
            await completeDossierSignatureAsync(
                order,
                request.DossierSignature,
                session.DossierTransferDataId);

            // A session with an agreement transfer id requires the agreement signature; the signed
            // PDF gets a fresh id in SignedValidationAgreements, which is recorded on the order.
            if (session.AgreementTransferDataId != null)
            {
                if (request.AgreementSignature == null)
                {
                    throw new ApiException(
                        ErrorCodes.RequestValidationFailed,
                        "The agreement signature must be given"
                    );
                }

                var agreementPdf = await completePdfSignatureAsync(request.AgreementSignature, session.AgreementTransferDataId.Value);
                var agreementId = Guid.NewGuid();
                await this.blobStorage.PutAsync(BlobStorageFolders.SignedValidationAgreements, agreementId, agreementPdf);
                order.SignedValidationAgreementStorageId = agreementId;
            }

            order.ValidationAgentIpAddress = requestContext.GetIpAddress();
            // The additional dossier id is detached from the order here, but its blob is only
            // deleted after the order is saved, so a failed save leaves the blob in place.
            var additionalDossierStorageId = order.AdditionalDossierStorageId;
            order.AdditionalDossierStorageId = null;

            transitionDescDto = new OrderStatusTransitionDescDto()
            {
                Description = request.Description
            };
            // May change the order's status, so the event chosen below reflects the status after
            // resource processing.
            var (holderNotification, agentNotification) = await processOrderResourcesAsync(order, transitionDescDto);

            // DecidedPendingAgreement records OrderValidationSignatured; any other resulting
            // status records OrderValidationFinished.
            entitiesRepository.AddEvent(requestContext.Agent,
                order.Status == OrderStatus.DecidedPendingAgreement
                    ? EventTypes.OrderValidationSignatured
                    : EventTypes.OrderValidationFinished,
                order
            );
            await UpdateAndSaveOrderAsync(order);
            // Notifications are enqueued only after the order is saved, and only when processing
            // produced them (null otherwise).
            holderNotification?.Enqueue(jobScheduler);
            agentNotification?.Enqueue(jobScheduler);
            if (additionalDossierStorageId != null)
            {
                await this.blobStorage.DeleteIfExistsAsync(BlobStorageFolders.OrderAdditionalDossier, additionalDossierStorageId.Value);
            }

            // CanAgentIssue is true only when the order can currently be issued by agents and the
            // calling user is the order's validation agent.
            var success = CheckOrderCanCurrentlyBeIssuedByAgents(order, out _);
            return new()
            {
                CanAgentIssue = success && user.Id == order.ValidationAgentId
            };
        }

        /// <summary>
        /// Raises the order's alert and records an AlertSetOrder event whose details come from the
        /// localizer in the default culture; when alerts are disabled it changes nothing.
        /// </summary>
        private void setAlertFlag(Order order, string eventDetailsLocalizerKey)
        {
            if (!alertConfig.Value.Enabled)
            {
                return;
            }

            order.Alert = true;

            var localeCulture = generalConfig.Value.GetDefaultCultureInfo();
            // The culture context lives until the method ends, so the localizer lookup below runs
            // inside it.
            using var _ = localeCulture.CreateContext();
            this.entitiesRepository.AddEvent(
                requestContext.Agent,
                EventTypes.AlertSetOrder,
                order,
                localizer[eventDetailsLocalizerKey]
            );
        }

        /// <summary>
        /// Result is null when the PBS step is not completed, false for the invalid case and true
        /// otherwise; shouldProceed is false only when the order has just been declined.
        /// </summary>
        private async Task<(bool? result, bool shouldProceed)> isValidPSBioEnrollmentAsync(BrazilOrder brazilOrder)
        {
            bool requirementsPassed = true;

            if (!brazilOrder.CompletedValidationSteps.Contains(OrderValidationSteps.PBS))
            {
                return (null, requirementsPassed);
            }

            // The invalid case is a PSBio Enrollment on a Recurrence order whose holder has no
            // CNH, with a null HolderHasCnh counted as no CNH.
            if (brazilOrder.GetResolvedNorletraPSBioOperation() == NorletraPSBioApiTypes.Enrollment
                && brazilOrder.IssueType == IssueTypes.Recurrence
                && (brazilOrder.HolderHasCnh ?? false) == false)
            {
                // An already approved order is not declined; it is flagged with an alert instead
                // and processing continues.
                if (brazilOrder.ApprovalDate != null)
                {
                    setAlertFlag(brazilOrder, "VideoconferenceEnrollWithoutRenach");
                    return (false, requirementsPassed);
                }

                // Otherwise the order is declined and the caller must stop routing it, which the
                // negated flag signals.
                await declineOrderAsync(brazilOrder, OrderDeclineReasons.InvalidPSBioEnrollmentWithoutCnh);
                return (false, !requirementsPassed);
            }

            return (true, requirementsPassed);
        }

        /// <summary>
        /// Decides the order's next state; waiting resources take precedence over the PSBio
        /// enrollment check, which takes precedence over confirmation requirements, and approval
        /// happens only when none applies.
        /// </summary>
        private async Task<(Notification holderNotification, Notification agentNotification)> processOrderResourcesAsync(
            Order order,
            OrderStatusTransitionDescDto transitionDescDto = null
        )
        {
            // Recomputed and stored on every call, so reasons resolved since the last run are
            // dropped.
            order.WaitingResourcesReasons = checkCompleteResources(order);

            if (order.WaitingResourcesReasons.Any())
            {
                // Skips SetStatusAsync when the order is already waiting, as in the
                // OnResourceCompletedAsync path.
                if (order.Status != OrderStatus.WaitingResources)
                {
                    await SetStatusAsync(order, OrderStatus.WaitingResources, transitionDesc: transitionDescDto);
                }

                return (null, null);
            }

            // Only applies when PSBio is the configured biometric collection type; the isValid
            // result is not used, only whether to continue.
            if (order is BrazilOrder brazilOrder && orderConfig.Value.BiometricCollectionType == BiometricCollectionTypes.PSBio)
            {
                var (isValid, shouldProceed) = await isValidPSBioEnrollmentAsync(brazilOrder);
                if (!shouldProceed)
                {
                    return (null, null);
                }
            }

            // A null result is treated as no requirements.
            var confirmationRequirements = await ComputeConfirmationRequirementAsync(order) ?? new();
            if (confirmationRequirements.Any())
            {
                await SetStatusAsync(order, OrderStatus.WaitingConfirmation, transitionDesc: transitionDescDto);
                // The queue entry date is set after the status change, and the requirement reasons
                // are kept for validateConfirmationSignatures.
                order.ConfirmationQueueEnterDate = timeProvider.Now;
                order.ConfirmationRequirementReasons = confirmationRequirements;

                // Resetting IgnoreAutomaticSafMatch makes validateConfirmationSignatures reject
                // the order until that flag is set again.
                if (confirmationRequirements.Contains(ConfirmationRequirementReasons.SafHolderDataSuspect))
                {
                    order.IgnoreAutomaticSafMatch = false;
                }

                return (null, null);
            }

            return await setOrderApprovedAndGetNotificationAsync(order, transitionDescDto);
        }

        private bool isDocumentValidationCompleted(Order order)
        {
            // Validations needing manual approval are ignored; a null or empty list counts as
            // complete.
            return order.DocumentValidations == null || order.DocumentValidations.Where(d => !d.RequiresManualApproval).All(d => d.CompletedDate != null);
        }

        private bool isVideoConferenceCompleted(Order order)
        {
            if (order.IssueType != IssueTypes.Recurrence)
            {
                return true;
            }

            // Only Recurrence orders need this, and they need an active videoconference that has a
            // recording; with no videoconference the result is false.
            return order.ActiveVideoConference?.HasRecording() ?? false;
        }

        /// <summary>
        /// Orders that are not Brazil orders, or have no resolved PSBio status, count as complete;
        /// otherwise only the end statuses listed below do, so Suspicious or UnexpectedOrSuspicious
        /// still count as pending.
        /// </summary>
        private bool isPsBioCompleted(Order order)
        {
            if (!(order is BrazilOrder brazilOrder))
            {
                return true;
            }

            var psBioStatus = brazilOrder.GetResolvedNorletraPSBioStatus();

            if (psBioStatus is null)
            {
                return true;
            }

            var psBioEndStatus = new List<BiometricCollectionStatus>
            {
                BiometricCollectionStatus.Checked,
                BiometricCollectionStatus.Divergent,
                BiometricCollectionStatus.Unexpected,
                BiometricCollectionStatus.Failed,
                BiometricCollectionStatus.InterruptedWillRetry,
                BiometricCollectionStatus.InterruptedWillNotRetry,
            };

            return psBioEndStatus.Contains(psBioStatus.Value);

        }

        /// <summary>
        /// Builds the reasons in a fixed order: document validation, then videoconference, then
        /// PSBio, because the PSBio decision depends on whether an earlier reason was already
        /// added.
        /// </summary>
        private List<WaitingResourcesReasons> checkCompleteResources(Order order)
        {
            var waitingResourcesReasons = new List<WaitingResourcesReasons>();

            // DocumentValidation
            if (!isDocumentValidationCompleted(order))
            {
                waitingResourcesReasons.Add(WaitingResourcesReasons.DocumentValidation);
            }

            // VideoConference
            if (!isVideoConferenceCompleted(order))
            {
                waitingResourcesReasons.Add(WaitingResourcesReasons.VideoConference);
            }

            // PsBioEnrollmentValidation
            if (!isPsBioCompleted(order))
            {
                // For example, a Brazil order with pending PSBio, no other reasons and a DataValid
                // Match is not held for PSBio and can move on.
                var shouldWait = shouldWaitForPSBio(order, waitingResourcesReasons.Any());

                if (shouldWait)
                {
                    waitingResourcesReasons.Add(WaitingResourcesReasons.PSBioEnrollmentValidation);
                }
            }

            return waitingResourcesReasons;
        }

        /// <summary>
        /// Waits for PSBio whenever another resource is pending; for Brazil orders with nothing
        /// else pending, a DataValid result of Match, NoDataMatch or null means no wait, and any
        /// other result waits.
        /// </summary>
        private bool shouldWaitForPSBio(Order order, bool alreadyWaitingOtherResources)
        {
            // if has any resource to wait for, also wait for PSBio one
            if (alreadyWaitingOtherResources)
            {
                return true;
            }

            if (order is BrazilOrder brazilOrder)
            {
                return brazilOrder.DataValidResponseType switch
                {
                    DataValidResponseTypes.Match or DataValidResponseTypes.NoDataMatch or null => false,
                    _ => true
                };
            }

            return true;
        }

        /// <inheritdoc />
        public async Task<(Notification holderNotification, Notification agentNotification)> OnResourceCompletedAsync(Order order)
        {
            // Calls for orders not in WaitingResources are ignored and return no notifications.
            if (order.Status != OrderStatus.WaitingResources)
            {
                return (null, null);
            }

            // Marks the time of the resource update before rerunning the routing; the
            // notifications are returned to the caller rather than enqueued here.
            order.LastResourceUpdateDate = timeProvider.Now;
            var (holderNotification, agentNotification) = await processOrderResourcesAsync(order);
            return (holderNotification, agentNotification);
        }

        /// <summary>
        /// Preconditions for confirmation signatures, checked in a fixed order with the first
        /// failure thrown: status, suspected flag, liveness, SAF suspicion, alert, then for Brazil
        /// orders PSBio and DataValid.
        /// </summary>
        private void validateConfirmationSignatures(Order order, bool allowForceApprove)
        {
            if (order.Status != OrderStatus.InConfirmation)
            {
                throw new ApiException(
                    ErrorCodes.OrderIsInWrongValidationStatus,
                    $"Cannot start confirmation signature of order {order.Id} with status {order.Status} as confirmation"
                );
            }

            if (order.Suspected)
            {
                throw new ApiException(ErrorCodes.OrderIsSuspected,
                    "Cannot perform confirmation signatures for order " + order.Number + " due to suspected flag");
            }

            ValidateLivenessSucceededOrBypassed(order);

            // A SAF suspicion blocks confirmation until IgnoreAutomaticSafMatch has been set on
            // the order.
            if (order.ConfirmationRequirementReasons.Contains(ConfirmationRequirementReasons.SafHolderDataSuspect) && !order.IgnoreAutomaticSafMatch)
            {
                throw new ApiException(ErrorCodes.OrderHolderDataIsSuspectedBySaf,
                    "Cannot perform confirmation signatures for order " + order.Number + " due to holder data being suspected by automatic SAF matching");
            }

            // The alert flag only blocks while alerts are enabled in configuration.
            if (this.alertConfig.Value.Enabled && order.Alert)
            {
                throw new ApiException(ErrorCodes.OrderHasAlert,
                    "Cannot perform confirmation signatures for order " + order.Number + " due to alert flag");
            }

            if (order is BrazilOrder brazilOrder)
            {
                var psBioStatus = brazilOrder.GetResolvedNorletraPSBioStatus();

                // Allowed PSBio statuses are none, Checked and Suspicious, plus
                // UnexpectedOrSuspicious only when allowForceApprove is true; Divergent, for
                // example, always throws.
                if (psBioStatus is not null
                    && psBioStatus != BiometricCollectionStatus.Checked
                    && psBioStatus != BiometricCollectionStatus.Suspicious
                    && ((psBioStatus != BiometricCollectionStatus.UnexpectedOrSuspicious) || !allowForceApprove))
                {
                    throw new ApiException(ErrorCodes.CurrentPSBioResultDoesNotAllowApproval,
                        $"Order {order.Id} does not have Norletra PSBio status ok or ok preliminary. Resolve before approve");
                }

                // DataValid results of null, Match, NoDataMatch or OneValidationFailed are
                // accepted; any other result throws.
                if (brazilOrder.DataValidResponseType is not null &&
                    brazilOrder.DataValidResponseType
                    is not DataValidResponseTypes.Match
                    and not DataValidResponseTypes.NoDataMatch
                    and not DataValidResponseTypes.OneValidationFailed)
                {
                    throw new ApiException(ErrorCodes.OrderHolderDataIsSuspectedByDataValid,
                        "Cannot perform confirmation signatures for order " + order.Number + " due to datavalid no match");
                }
            }
        }
    }
}
