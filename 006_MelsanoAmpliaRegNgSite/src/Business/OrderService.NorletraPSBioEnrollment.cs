/*
 * Runs the NorletraPSBio biometric flow for Brazilian orders: it checks a capture, enrolls or
 * verifies it remotely, stores the raw capture as JSON in blob storage, and applies transaction
 * statuses that arrive by webhook or by polling. Enroll and verify follow the same sequence:
 * editability, Brazil-order and liveness checks, then quality validation, the remote call, event
 * and transaction records, and saveTransactionAsync. saveTransactionAsync resets the order's
 * validation step and TCN fields and then applies the new transaction's status. Order changes are
 * saved through UpdateAndSaveOrderAsync, and notifications are queued only after that save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SharedApi = Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Classes;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public partial class OrderService : IOrderService
    {
        /// <summary>
        /// Rejects bad requests in two ways. Setup and input problems throw ApiException. Capture
        /// problems return a response with Failure set. A response with no Failure means the
        /// capture passed. requireFingerprintOrJustification lets callers demand either an acquired
        /// finger or a written reason for having none.
        /// </summary>
        private async Task<Api.NorletraPSBio.AppBiometricBaseResponse> validateBiometricsAsync(BrazilOrder order, Api.NorletraPSBio.BiometricsData request, bool requireFingerprintOrJustification)
        {
            if (orderConfig.Value.BiometricCollectionType != SharedApi.BiometricCollectionTypes.NorletraPSBio)
            {
                throw new Classes.ApiException(
                    SharedApi.ErrorCodes.UnexpectedEvaluationError,
                    $"Received NorletraPSBio update biometrics without biometric collection type NorletraPSBio configured for order {order.Id}");
            }

            // A face part is mandatory in every request. Only its presence is checked here; its
            // own status and quality are judged after the remote evaluation.
            var facePart = request.BodyParts.FirstOrDefault(bp => bp.BodyPart == Api.NorletraPSBio.BodyPartTypes.Face);
            if (facePart is null)
            {
                throw new Classes.ApiException(
                    SharedApi.ErrorCodes.MandatoryParameters,
                    $"Received NorletraPSbio update biometrics without a face biometrics for order {order.Id}");
            }

            // Uses the status sent by the client, not the evaluated one. Any non-face part with
            // status Acquired counts as a fingerprint.
            bool hasFingerprint = request.BodyParts.Any(bp => bp.BodyPart != Api.NorletraPSBio.BodyPartTypes.Face && bp.Status == Api.NorletraPSBio.BodyPartStatus.Acquired);

            if (requireFingerprintOrJustification && !hasFingerprint && string.IsNullOrEmpty(request.FingerprintAbsenceJustification))
            {
                throw new Classes.ApiException(
                    SharedApi.ErrorCodes.MandatoryInformationMissing,
                    "FingerprintAbsenceJustification is required");
            }

            Api.NorletraPSBio.EvaluateBiometricsResponse response;
            try
            {
                // Any exception from the evaluation call is logged and turned into a
                // ServiceIsUnavailable failure, so the caller gets a result instead of an error.
                response = await norletraPSBioService.EvaluateBiometricsAsync(request.BodyParts);
            }
            catch (System.Exception ex)
            {
                logger.LogError(ex, "Failed to evaluate biometrics for order {OrderId}", order.Id);
                return new Api.NorletraPSBio.AppBiometricBaseResponse
                {
                    Failure = Api.NorletraPSBio.AppBiometricBaseFailures.ServiceIsUnavailable
                };
            }

            // Each requested part is matched to its evaluated result. A part listed twice is
            // looked up twice and can appear twice in the low-quality list.
            var lowQualityBodyParts = new List<Api.NorletraPSBio.BodyPartTypes>();
            bool hasAlreadyRegistered = false;

            foreach (var bodyPart in request.BodyParts)
            {
                var qualityResult = response.BodyParts.FirstOrDefault(bp => bp.BodyPart == bodyPart.BodyPart);
                if (qualityResult is null)
                {
                    // Every requested part must come back from the evaluation. A missing one is
                    // treated as an evaluation error, not as a quality failure.
                    throw new Classes.ApiException(
                        SharedApi.ErrorCodes.UnexpectedEvaluationError,
                        $"NorletraPSBio evaluation response did not include body part {bodyPart.BodyPart} for order {order.Id}");
                }

                // AlreadyRegistered takes precedence over everything else
                if (qualityResult.Status == Api.NorletraPSBio.BodyPartStatus.AlreadyRegistered)
                {
                    hasAlreadyRegistered = true;
                    continue;
                }

                if (qualityResult.Status == Api.NorletraPSBio.BodyPartStatus.LowQuality)
                {
                    // A part the service itself rates LowQuality is collected without checking the
                    // numeric score.
                    lowQualityBodyParts.Add(bodyPart.BodyPart);
                    continue;
                }

                // Face-specific checks
                if (bodyPart.BodyPart == Api.NorletraPSBio.BodyPartTypes.Face)
                {
                    // ICAO check: if there are warnings and no justification provided
                    if (response.IcaoWarnings is not null && response.IcaoWarnings.Any() && string.IsNullOrEmpty(request.IcaoJustification))
                    {
                        // This throws during the loop, so a face with ICAO warnings and no
                        // justification stops validation even if other parts already failed. It is
                        // reached only when the face was not AlreadyRegistered or LowQuality.
                        throw new Classes.ApiException(
                            SharedApi.ErrorCodes.IcaoJustificationMissing,
                            "IcaoJustification is required");
                    }

                    continue;
                }

                // Bodypart-specific checks
                if (qualityResult.Status == Api.NorletraPSBio.BodyPartStatus.PermanentlyAbsent)
                {
                    // Body part is permanently absent — no quality check needed
                    continue;
                }

                // Both absence statuses skip the score threshold, so an absent finger never causes
                // a Retry.
                if (qualityResult.Status == Api.NorletraPSBio.BodyPartStatus.Temporarily_Absent)
                {
                    // Body part temporarily absent — bypass quality check
                    continue;
                }

                // Only fingers with a usable status reach this point. For example, with
                // FingerMinQualityScore set to 40, a finger scoring 35 is added to the list and
                // one scoring 40 passes.
                if (qualityResult.Quality < norletraPSBioConfig.Value.FingerMinQualityScore)
                {
                    lowQualityBodyParts.Add(bodyPart.BodyPart);
                }
            }

            // Return AlreadyRegistered failure if any body part was already registered
            if (hasAlreadyRegistered)
            {
                return new Api.NorletraPSBio.AppBiometricBaseResponse
                {
                    Failure = Api.NorletraPSBio.AppBiometricBaseFailures.AlreadyRegistered
                };
            }

            // Return Retry failure if any body part had low quality
            if (lowQualityBodyParts.Any())
            {
                return new Api.NorletraPSBio.AppBiometricBaseResponse
                {
                    Failure = Api.NorletraPSBio.AppBiometricBaseFailures.Retry,
                    LowQualityBodyParts = lowQualityBodyParts
                };
            }

            return new Api.NorletraPSBio.AppBiometricBaseResponse();
        }

        /// <summary>
        /// Resets the order's biometric state for a new transaction identified by tcn. It does not
        /// save the order; callers persist it afterwards through UpdateAndSaveOrderAsync.
        /// </summary>
        private async Task saveTransactionAsync(BrazilOrder order, Api.NorletraPSBio.BiometricsData request, string tcn)
        {
            // The NorletraPSBio step, and the DuplicateCertificate step for duplicate issues, are
            // removed first. The status update below can then set the NorletraPSBio step again if
            // the new transaction qualifies.
            order.RemoveCompletedValidationStep(SharedApi.OrderValidationSteps.NorletraPSBio);
            if (order.IssueType == Api.IssueTypes.Duplicate)
            {
                order.RemoveCompletedValidationStep(SharedApi.OrderValidationSteps.DuplicateCertificate);
            }
            // Any earlier related transaction is cleared, so later webhooks for the old related
            // TCN no longer match this order as related.
            order.NorletraPSBioRelatedTransactionTcn = null;
            order.NorletraPSBioRelatedTransactionStatus = null;
            order.NorletraPSBioRelatedTransactionOperation = null;

            var transactionData = await norletraPSBioService.GetBiometricTransactionStatusAsync(tcn);
            // The new TCN is the order's main transaction, so its status is applied through the
            // non-related path.
            await updateOrderBiometricTransactionStatusAsync(order, transactionData, false);

            // A new blob id is generated on every save, so each capture is written under a fresh
            // id and the order points only to the latest one.
            order.NorletraPSBioDataBlobId = Guid.NewGuid();
            order.NorletraPSBioTcn = tcn;

            // An IDN is fetched only when an IdnKeyId is configured and the order has no IDN yet.
            // An existing IDN is kept across re-enrollments.
            if (appAmpliaOptions.Value.IdnKeyId != null && string.IsNullOrEmpty(order.NorletraPSBioIdn))
            {
                order.NorletraPSBioIdn = await ampliaHelperService.GetIdnAsync(order.TypedHolder.Cpf);
            }

            order.NorletraPSBioDate = timeProvider.Now;

            // Stores the serialized request under the new blob id. GetBiometricsDataAsync and
            // GenerateNorletraPSBioReportAsync read it back from there.
            await blobStorage.PutStringAsync(BlobStorageFolders.NorletraPSBioData, order.NorletraPSBioDataBlobId.Value, Newtonsoft.Json.JsonConvert.SerializeObject(request));
        }

        public async Task<Api.NorletraPSBio.AppEnrollResponse> NorletraPSBioEnrollAsync(Entities.Order order, Api.NorletraPSBio.BiometricsData request, bool trySendEarlyIssueKey2, bool requireFingerprintOrJustification)
        {
            EnsureOrderDataIsEditable(order);

            var brazilOrder = ensureBrazilOrder(order);

            ValidateLivenessSucceededOrBypassed(order);

            // A failed validation is returned to the caller before the enroll service is called.
            // In that case no event, transaction or order change is recorded.
            var validateResponse = await validateBiometricsAsync(brazilOrder, request, requireFingerprintOrJustification);
            if (!validateResponse.Success)
            {
                return new Api.NorletraPSBio.AppEnrollResponse
                {
                    Failure = validateResponse.Failure,
                    LowQualityBodyParts = validateResponse.LowQualityBodyParts,
                };
            }

            var response = await norletraPSBioService.EnrollAsync(brazilOrder, request);

            entitiesRepository.AddEvent(requestContext.Agent, SharedApi.EventTypes.PSBioEnroll, order, $"TCN: {response.Tcn}, Result: {response.Result}");

            orderTransactionService.AddOrderTransaction(order, SharedApi.OrderTransactionSubtype.NorletraPSEnroll);

            await saveTransactionAsync(brazilOrder, request, response.Tcn);

            // The early-key notification is prepared before the save but queued only after it
            // succeeds. If UpdateAndSaveOrderAsync throws, nothing is queued.
            var notification = trySendEarlyIssueKey2 ? GetEarlyKey2NotificationIfConfigured(order) : null;

            await UpdateAndSaveOrderAsync(order);

            notification?.Enqueue(jobScheduler);

            // Validations are defined after the order is saved, so they see the new TCN and
            // validation-step state.
            await documentValidationService.DefineAndSaveOrderValidationsAsync(order, true);

            return new Api.NorletraPSBio.AppEnrollResponse();
        }

        public async Task<Api.NorletraPSBio.AppVerifyResponse> NorletraPSBioVerifyAsync(Entities.Order order, Api.NorletraPSBio.BiometricsData request, bool trySendEarlyIssueKey2, bool requireFingerprintOrJustification)
        {
            EnsureOrderDataIsEditable(order);

            var brazilOrder = ensureBrazilOrder(order);

            ValidateLivenessSucceededOrBypassed(order);

            // The same validation as enrollment. A failure returns early without calling the
            // verify service.
            var validateResponse = await validateBiometricsAsync(brazilOrder, request, requireFingerprintOrJustification);
            if (!validateResponse.Success)
            {
                return new Api.NorletraPSBio.AppVerifyResponse
                {
                    Failure = validateResponse.Failure,
                    LowQualityBodyParts = validateResponse.LowQualityBodyParts,
                };
            }

            var response = await norletraPSBioService.VerifyAsync(brazilOrder, request);

            // Only Identificado and the two Erro_Criticidade results go on to be recorded. Fraud
            // suspicion, re-registration and any other result throw before any event, transaction
            // or order change is stored.
            switch (response.Result)
            {
                case Api.NorletraPSBio.VerifyResults.Identificado:
                case Api.NorletraPSBio.VerifyResults.Erro_Criticidade_Alta:
                case Api.NorletraPSBio.VerifyResults.Erro_Criticidade_Baixa:
                    break;
                case Api.NorletraPSBio.VerifyResults.NegadoPorSuspeitaDeFraude:
                case Api.NorletraPSBio.VerifyResults.Identificado_Com_Recadastro_Altertado:
                default:
                    throw new Classes.ApiException(
                        SharedApi.ErrorCodes.UnexpectedExternalResponse,
                        $"Received unexpected return on verify request: {response.Result}");
            }

            entitiesRepository.AddEvent(requestContext.Agent, SharedApi.EventTypes.PSBioVerify, order, $"TCN: {response.Tcn}, Result: {response.Result}");

            orderTransactionService.AddOrderTransaction(order, SharedApi.OrderTransactionSubtype.NorletraPSVerify);

            await saveTransactionAsync(brazilOrder, request, response.Tcn);

            var notification = trySendEarlyIssueKey2 ? GetEarlyKey2NotificationIfConfigured(order) : null;

            await UpdateAndSaveOrderAsync(order);
            
            notification?.Enqueue(jobScheduler);

            await documentValidationService.DefineAndSaveOrderValidationsAsync(order, true);

            return new Api.NorletraPSBio.AppVerifyResponse();
        }

        /// <summary>
        /// Returns the PDF stream, its file name and MIME type. The stream is rewound to position 0
        /// so the caller reads from the start. The caller owns the stream and must dispose it.
        /// </summary>
        public async Task<(Stream, string, string)> GenerateNorletraPSBioReportAsync(Entities.Order order)
        {
            var brazilOrder = ensureBrazilOrder(order);

            if (!brazilOrder.NorletraPSBioDataBlobId.HasValue)
            {
                throw new ApiException(SharedApi.ErrorCodes.UnexpectedEvaluationError, $"Order {order.Number} does not have biometrics data");
            }

            var data = await blobStorage.GetStringAsync(BlobStorageFolders.NorletraPSBioData, brazilOrder.NorletraPSBioDataBlobId.Value);

            var stream = new MemoryStream();
            await norletraPSBioReportGenerator.GenerateReportAsync(stream, brazilOrder, data);
            stream.Seek(0, SeekOrigin.Begin);

            return (stream, fileNames.Value.PSBioReport, "application/pdf");
        }

        /// <summary>
        /// Same as GenerateNorletraPSBioReportAsync, but it reads the blob referenced by
        /// NorletraPSBioCpfExistsDataBlobId from the same folder and uses the CPF-exists report
        /// layout.
        /// </summary>
        public async Task<(Stream, string, string)> GenerateNorletraPSBioCpfExistsReportAsync(Entities.Order order)
        {
            var brazilOrder = ensureBrazilOrder(order);

            if (!brazilOrder.NorletraPSBioCpfExistsDataBlobId.HasValue)
            {
                throw new ApiException(SharedApi.ErrorCodes.UnexpectedEvaluationError, $"Order {order.Number} does not have biometrics data");
            }

            var data = await blobStorage.GetStringAsync(BlobStorageFolders.NorletraPSBioData, brazilOrder.NorletraPSBioCpfExistsDataBlobId.Value);

            var stream = new MemoryStream();
            await norletraPSBioReportGenerator.GenerateCpfExistsReportAsync(stream, brazilOrder, data);
            stream.Seek(0, SeekOrigin.Begin);

            return (stream, fileNames.Value.PSBioCpfExistsReport, "application/pdf");
        }

        public async Task<Melsano.AmpliaRegNg.Api.NorletraPSBio.GetOperationResponse> GetNorletraPSBioOperationAsync(Entities.Order order)
        {
            var brazilOrder = ensureBrazilOrder(order);

            // Data about an existing CPF registration, when returned, is stored and the order is
            // saved before a session is created for the operation.
            var (response, cpfExistsData) = await processSimilarPSBioEnrollAndGetOperationAsync(brazilOrder);

            if (cpfExistsData is not null)
            {
                await SaveCpfExistsDataAsync(brazilOrder, cpfExistsData);
                await UpdateAndSaveOrderAsync(order);
            }

            // The returned State is the second item of the session created for the chosen
            // operation. Any operation other than Enroll or Verify throws.
            switch (response.Operation)
            {
                case Api.BiometricCollectionOperationTypes.Enroll:
                    response.State = apiSessionProvider.CreateEnrollSession(order.Number).Item2;
                    break;
                case Api.BiometricCollectionOperationTypes.Verify:
                    response.State = apiSessionProvider.CreateVerifySession(order.Number).Item2;
                    break;
                default:
                    throw new ArgumentException($"Receveid unexpected {nameof(Api.BiometricCollectionOperationTypes)} {response.Operation}");
            }

            return response;
        }

        /// <summary>
        /// Handles a status callback for a TCN. The order is found by TCN. A TCN that matches the
        /// order's related transaction is applied through the related-transaction path, and any
        /// other match through the main one.
        /// </summary>
        public async Task NorletraPSBioWebhookAsync(Api.NorletraPSBio.BiometricTransactionStatusData request)
        {
            var order = await orderRepository.SelectByTcnAsync(request.Tcn);
            if (order is null)
            {
                // NOTE:
                // It is extremelly unlikely that the order was discarded
                // So we assume we are here because we have changed the TCN
                // Since we have already registered the user with this TCN
                // we have to ignore its webhook call
                logger.LogInformation("Unable to find order with {TCN}, the TCN has probablly been changed, ignoring webhook.", request.Tcn);
                return;
            }

            // For example, if the order's related TCN is "B" and the callback carries "B", the
            // related update runs. A callback for the main TCN "A" runs the regular update.
            bool isRelatedTcn = order.NorletraPSBioRelatedTransactionTcn == request.Tcn;

            await updateOrderBiometricTransactionStatusAsync(order, request, isRelatedTcn);

            var (notification, agentNotification) = await OnResourceCompletedAsync(order);

            // Notifications from OnResourceCompletedAsync are queued only after the order is
            // saved.
            await UpdateAndSaveOrderAsync(order);

            notification?.Enqueue(jobScheduler);
            agentNotification?.Enqueue(jobScheduler);
        }

        /// <summary>
        /// Polls the status of the order's main TCN, with the same follow-up steps as the webhook.
        /// It throws when the order has no TCN yet.
        /// </summary>
        public async Task UpdateOrderBiometricTransactionStatusAsync(Entities.Order order)
        {
            var brazilOrder = ensureBrazilOrder(order);

            if (string.IsNullOrEmpty(brazilOrder.NorletraPSBioTcn))
            {
                throw new Classes.ApiException(
                    SharedApi.ErrorCodes.OrderDoesNotHaveTcn,
                    $"Order {order.Number} does not have a TCN");
            }

            var tcnData = await norletraPSBioService.GetBiometricTransactionStatusAsync(brazilOrder.NorletraPSBioTcn);

            await updateOrderBiometricTransactionStatusAsync(brazilOrder, tcnData, false);

            var (holderNotification, agentNotification) = await OnResourceCompletedAsync(order);

            await UpdateAndSaveOrderAsync(order);

            holderNotification?.Enqueue(jobScheduler);
            agentNotification?.Enqueue(jobScheduler);
        }

        /// <summary>
        /// Maps a collection status to order actions. Suspicious_Data only raises an alert flag
        /// when a certificate exists; without a certificate it falls through to the final branch
        /// like any other status.
        /// </summary>
        private async Task updateOrderBiometricTransactionStatusAsync(BrazilOrder order, Api.BiometricCollectionStatus status)
        {
            if (status == Api.BiometricCollectionStatus.Suspicious_Data && order.AmpliaCertificateId != null)
            {
                setAlertFlag(order, "OrderWithSuspectedFraudAndCertificate");
            }
            else if (status == Api.BiometricCollectionStatus.PermanentFail)
            {
                // Both failure statuses revoke an issued certificate or decline the order.
                // Notified orders are left unchanged in both cases.
                if (order.Status == SharedApi.OrderStatus.Issued)
                {
                    await revokeCertificateAsync(order, SharedApi.OrderRevocationReasons.PSBioIdentityCrossingError, null, null, null, null);
                }
                else if (order.Status != SharedApi.OrderStatus.Notified)
                {
                    await declineOrderAsync(order, SharedApi.OrderDeclineReasons.PSBioIdentityCrossingError, null, null, null);
                }
            }
            else if (status == Api.BiometricCollectionStatus.WaitingDocumentationDueToAnErrorInVerification)
            {
                if (order.Status == SharedApi.OrderStatus.Issued)
                {
                    await revokeCertificateAsync(order, SharedApi.OrderRevocationReasons.IdentityCrossingErrorNotFixed, null, null, null, null);
                }
                else if (order.Status != SharedApi.OrderStatus.Notified)
                {
                    await declineOrderAsync(order, SharedApi.OrderDeclineReasons.IdentityCrossingErrorNotFixed, null, null, null);
                }
            }
            else if (status == Api.BiometricCollectionStatus.Cancelled)
            {
                // A Cancelled status never changes the order. It is only logged as a warning when
                // the cancellation was not started from this side.
                if (!order.TcnCancellationStarted)
                {
                    logger.LogWarning(
                        "Receveid unexpected {EnumName} {Status} (we did not started it's cancelation), in order {OrderId}",
                        nameof(Api.BiometricCollectionStatus),
                        Api.BiometricCollectionStatus.Cancelled,
                        order.Id);
                }
            }
            else
            {
                // The validation step is marked complete only while the order is still Created,
                // InProcess or Analysing. For example, Successful on an Issued order changes
                // nothing.
                if (order.Status == SharedApi.OrderStatus.Created ||
                    order.Status == SharedApi.OrderStatus.InProcess ||
                    order.Status == SharedApi.OrderStatus.Analysing)
                {
                    if (
                        status == Api.BiometricCollectionStatus.Initiated ||
                        status == Api.BiometricCollectionStatus.Successful ||
                        status == Api.BiometricCollectionStatus.Suspicious_Data ||
                        status == Api.BiometricCollectionStatus.AwaitingNewCollectionAttemptDueToAnErrorInVerification)
                    {
                        order.SetCompletedValidationStep(SharedApi.OrderValidationSteps.NorletraPSBio);
                    }
                }
            }
        }

        /// <summary>
        /// Routes the update by TCN kind. A related TCN goes to the related-transaction handler,
        /// and any other TCN goes to the overload that takes the status data.
        /// </summary>
        private async Task updateOrderBiometricTransactionStatusAsync(BrazilOrder order, Api.NorletraPSBio.BiometricTransactionStatusData request, bool isRelatedTcn)
        {
            if (isRelatedTcn)
            {
                await updateRelatedOrderBiometricTransactionStatusAsync(order, request);
            }
            else
            {
                await UpdateOrderBiometricTransactionStatusAsync(order, request);
            }
        }

        /// <summary>
        /// Returns null when no capture has been stored. Otherwise it deserializes the JSON written
        /// by saveTransactionAsync.
        /// </summary>
        public async Task<Api.NorletraPSBio.BiometricsData> GetBiometricsDataAsync(Entities.Order order)
        {
            var brazilOrder = ensureBrazilOrder(order);

            if (!brazilOrder.NorletraPSBioDataBlobId.HasValue)
            {
                return null;
            }

            var blobData = await blobStorage.GetStringAsync(BlobStorageFolders.NorletraPSBioData, brazilOrder.NorletraPSBioDataBlobId.Value);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Api.NorletraPSBio.BiometricsData>(blobData);
        }

        public async Task UpdateVideoConferenceActionStepAsync(Entities.Order order,  Api.VideoConference.UpdateVideoConferenceActionStep request)
        {
            EnsureOrderDataIsEditable(order);

            // The active conference id must be set before the ActiveVideoConference navigation is
            // written to.
            if (!order.ActiveVideoConferenceId.HasValue)
            {
                throw new Classes.ApiException(SharedApi.ErrorCodes.OrderDoesNotHaveActiveVideoConference, $"Order {order.Id} does not have a video conference");
            }

            order.ActiveVideoConference.ActionStep = request.Step;

            // Saves through the database context directly rather than through
            // UpdateAndSaveOrderAsync, so only the changed action step is persisted.
            await dbContext.SaveChangesAsync();
        }
    }
}
