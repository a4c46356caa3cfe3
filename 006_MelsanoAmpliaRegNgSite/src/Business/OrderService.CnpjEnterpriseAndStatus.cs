/*
 * Handles the Serpro CNPJ Enterprise V2 company query for orders and records order status
 * transitions. The pre-validation hook checks that a Brazilian order's holder type requires the
 * company-query document and that none exists yet, then runs the query with no agent. The query
 * either records a failure event or stores the generated PDF, the raw response and its stamp in
 * blob storage. It then swaps the holder's old query files for the new one in the database and
 * saves the order. Status changes become transition entities that can queue a webhook notification
 * for the order creator.
 */
using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.SerproClient;
using Melsano.SerproClient.Api.CnpjEnterpriseV2;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public partial class OrderService : IOrderService
    {
        // Best-effort query of Serpro CNPJ Enterprise V2 data right after the pre-validation document capture. 
        // Failures are logged but never interrupt or fail the order validation process.
        private async Task queryCnpjEnterpriseAfterPreValidationCaptureAsync(Entities.Order order)
        {
            // All four conditions must hold, so the method does nothing without Serpro
            // configuration, an organization identifier or a holder type.
            if (order is BrazilOrder && serproOptions.Value.IsConfigured()
                && !string.IsNullOrEmpty(order.Holder.OrganizationIdentifier) && order.HolderTypeId.HasValue)
            {
                try
                {
                    var holderType = await holderTypeService.GetFullAsync(order.HolderTypeId.Value);
                    // Comparing with true covers a missing holder type or a missing document list,
                    // since either yields null rather than false.
                    if (holderType?.RequiredDocumentTypes?.Contains(HolderFileTypes.DocEnterpriseQuery.ToString()) == true)
                    {
                        var holderFiles = await holderRepository.SelectFilesByTypeAsync(order.HolderId, HolderFileTypes.DocEnterpriseQuery);
                        // The query runs only if the holder has no company-query file yet, so an
                        // existing document is never replaced from here.
                        if (holderFiles.Count == 0)
                        {
                            var queryResponse = await QueryCnpjEnterpriseAsync(null, order);
                            if (!queryResponse.Success)
                                logger.LogWarning($"The Redesim query of order {order.Id} after the pre-validation document capture failed with {queryResponse.Failure}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is logged and swallowed, so the caller's validation continues
                    // regardless.
                    logger.LogError(ex, $"Failed to query Redesim for order {order.Id} after the pre-validation document capture");
                }
            }
        }

        /// <summary>
        /// The Serpro result in the tuple is null when the query failed, and set only on success.
        /// </summary>
        private async Task<(QueryCnpjEnterpriseResponse queryResponse, Melsano.SerproClient.Api.CnpjEnterpriseV2.CnpjEnterpriseV2Result serproResult)> 
            executeCnpjEnterpriseQueryAsync(Entities.Order order, Agent agent)
        {
            var brazilOrder = ensureBrazilOrder(order);
            var serproResult = await serproService.QueryCnpjEnterpriseV2Async(order.Holder.OrganizationIdentifier);
            // A value in failure means the result was rejected. For example, a null result is
            // passed as null to the check.
            var failure = checkCnpjEnterpriseQueryResult(serproResult?.Result, brazilOrder);
            if (failure.HasValue)
            {
                // Query failed - register the failure, update order, and return failure response
                entitiesRepository.AddEvent(agent, EventTypes.CnpjEnterpriseV2ValidationQuery, order, $"Failure: {failure.Value}");
                // A transaction is added on failure as well as on success, so every query attempt
                // is counted.
                orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.RedesimCnpjSearch, 1);
                await UpdateAndSaveOrderAsync(order);
                return (new QueryCnpjEnterpriseResponse { Failure = failure }, null);
            }

            // The PDF is written under the new file id, and the stream is disposed before the
            // metadata row is built.
            Guid fileId = Guid.NewGuid();
            using (Stream stream = await blobStorage.OpenWriteAsync(BlobStorageFolders.HolderFiles, fileId))
            {
                documentGenerator.GenerateQueryCnpjEnterprise(order, serproResult.Result, stream);
            }
            Guid sourceId = Guid.NewGuid();
            // The raw response and its stamp go to separate folders, and the HolderFile keeps both
            // ids.
            await blobStorage.PutStringAsync(BlobStorageFolders.HolderFileSources, sourceId, serproResult.Signature.RawResponse);
            Guid sourceSignatureId = Guid.NewGuid();
            await blobStorage.PutStringAsync(BlobStorageFolders.HolderFileSourceSignatures, sourceSignatureId, serproResult.Signature.Stamp);

            HolderFile file = new HolderFile()
            {
                Id = fileId,
                Holder = order.Holder,
                FileName = "consulta-cnpj",
                Type = HolderFileTypes.DocEnterpriseQuery.ToString(),
                MimeType = "application/pdf",
                CreationDate = DateTimeOffset.Now,
                SourceStorageId = sourceId,
                SourceSignatureStorageId = sourceSignatureId
            };
            dbContext.HolderFiles.Add(file);

            Expression<Func<HolderFile, bool>> oldFilesExpression = hf => 
                hf.HolderId == order.HolderId && hf.TypeCode == HolderFileTypes.DocEnterpriseQuery.GetCode();
            // This reads the database, where the new file is not saved yet, so it is not among the
            // files being removed.
            var oldFiles = await dbContext.HolderFiles.Where(oldFilesExpression).ToListAsync();
            dbContext.HolderFiles.RemoveRange(oldFiles);

            entitiesRepository.AddEvent(agent, EventTypes.CnpjEnterpriseV2ValidationQuery, order);
            orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.RedesimCnpjSearch, 1);
            // One save commits the new file, the removal of the old rows, the event and the
            // transaction.
            await UpdateAndSaveOrderAsync(order);

            // Cleanup old files
            oldFiles.ForEach(file => blobStorage.DeleteIfExistsAsync(BlobStorageFolders.HolderFiles, file.Id));

            return (new QueryCnpjEnterpriseResponse { EmptyCorporateStructure = hasEmptyCorporateStructure(serproResult.Result) }, serproResult.Result);
        }

        /// <summary>
        /// Builds a transition that copies the order's creator and agents at this moment, along
        /// with the optional reasons. It adds it through the repository without saving here and
        /// returns its id.
        /// </summary>
        public async Task<Guid> UpdateOrderStatusAsync(OrderStatus? previousStatus, OrderStatus status, Entities.Order order, OrderStatusTransitionDescDto transitionDesc = null, bool suppressWebhookNotification = false)
        {
            var transition = new OrderStatusTransition
            {
                Id = entitiesRepository.CreateId(),
                Date = timeProvider.Now,
                PreviousStatus = previousStatus,
                Status = status,
                OrderId = order.Id,
                OrderCreatorId = order.CreatorId,
                ValidationAgentId = order.ValidationAgentId,
                ConfirmationAgentId = order.ConfirmationAgentId,
                AgentId = requestContext.Agent?.Id,
                Description = transitionDesc?.Description,
                PendencyReason = transitionDesc?.PendencyReason,
                DeclineReason = transitionDesc?.DeclineReason,
                RevocationReason = transitionDesc?.RevocationReason,
                ReasonDesc = transitionDesc?.ReasonDesc,
            };

            entitiesRepository.AddEntity(transition);

            // A webhook notification is considered only when the order has a creator and the
            // caller has not suppressed it.
            if (transition.OrderCreatorId.HasValue && !suppressWebhookNotification)
                await webhookService.CreatePendingNotificationIfRequiredAsync(
                    transition.OrderCreatorId.Value, WebhookEventTypes.OrderStatusChanged, transition.Id);

            return transition.Id;
        }
    }
}
