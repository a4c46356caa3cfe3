using Melsano.Commons.BlobStorage;
using Melsano.Commons.EmailSender;
using Melsano.Commons.SmsSender;
using Melsano.NFEio.Api;
using Melsano.NFEio.Client;
using Melsano.Pki;
using Melsano.Scanner.Client;
using Melsano.Signer.Api;
using Melsano.Signer.Api.AccessTokens;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Draft;
using Melsano.Signer.Api.Locking;
using Melsano.Signer.Api.Refusal;
using Melsano.Signer.Api.Validations;
using Melsano.Signer.Api.Validations.InperSignatures;
using Melsano.Signer.Integrations.Telrivik.Abstractions;
using Melsano.Signer.Site.Business.Core;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configurations.OnPremise.TELRIVIK;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Documents;
using Melsano.Signer.Site.Services.Emails;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Repositories;
using iTextSharp.text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using static Melsano.Signer.Site.Services.Documents.InformationService;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    public async Task<DocumentEventDetailsModel?> GetEvent(Guid documentId, int eventId)
    {
        var evnt = await eventRepository.GetQueryByDocument(documentId, eventId).FirstAsync();

        // Details holds "|"-separated entries; only the one prefixed with "jsonBlobId:" matters,
        // and the prefix is cut off to leave the blob id. Example: "a|jsonBlobId:42" gives "42".
        var details = evnt.Details?.Split("|", StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(s => s.StartsWith("jsonBlobId:"))?["jsonBlobId:".Length..];

        // Events with no stored JSON blob return null instead of a model.
        if (details is null)
            return null;

        return mc.ToModel(
            evnt,
            evnt.Type switch
            {
                EventTypes.FlowEdited => await jsonService.GetIfExistsAsync<DocumentEventFlowEditedDetailsModel>(BlobStorageFolders.EventDetails, details),
                EventTypes.DocumentInformationEdited => await jsonService.GetIfExistsAsync<DocumentEventInformationEditedDetailsModel>(BlobStorageFolders.EventDetails, details),
                _ => null
            });
    }
    public async Task<(byte[], string, string)> GetEvidences(Guid evidencesStorageId)
    {
        var bytes = await blobStorage.GetIfExistsAsync(BlobStorageFolders.SignatureEvidences, evidencesStorageId);

        if (bytes == null)
            throw exception.Api(ErrorCodes.EvidencesNotFound, new { evidencesStorageId });

        var model = SignatureEvidencesModel.Deserialize(bytes);
        // The file name uses the evidence timestamp in UTC to the minute, for example
        // evidence_2020-01-02-03-04.json.
        return (bytes,  "application/json", $"evidence_{model.Timestamp.UtcDateTime:yyyy-MM-dd-HH-mm}.json");
    }
    public async Task RefuseAsync(RefusalRequest request, Document document, ClaimsPrincipal claims)
    {
        var currentAgent = business.CurrentAgent;

        FlowAction? flowAction = null;
        Guid? subscriptionId = null;
        if (request.FlowActionId is not null)
        {
            flowAction = flowActionRepository.GetDocumentFlowActionById(document, request.FlowActionId.Value);
            flowActionService.ValidateIsPendingForUser(flowAction, business.UserAgent());
            // The subscription id is the current agent's entry in the sign or approver rule; First
            // throws if the agent is not listed, though ValidateIsPendingForUser runs before it.
            subscriptionId = ((flowAction as SignRule) switch
            {
                SignRule signRule => signRule.SignRuleUsers.First(s => s.Agent == currentAgent).Id,
                _ when flowAction is ApproverRule approverRule => approverRule.ApproverRuleUsers.First(a => a.Agent == currentAgent).Id,
                _ => default(Guid?)
            });

        }
        else
            await authService.RequirePermissionAsync(claims, document, Permissions.Refuse);

        await refuseAsync(document, currentAgent, request.Reason, flowAction, false, subscriptionId);
    }
    public async Task<List<BatchItemResultModel>> BulkRefuseAsync(List<Guid> documentIds, string ticket, string reason, bool disableNotifications)
    {
        //Validacao do ticket
        var dto = await flowActionService.GetBulkFlowActionByTicket(ticket);

        //Atualiza os dados de FlowAction com base no ticket encontrado
        var flowAction = await flowActionService.ValidateBulkFlowActionAsyncByTicket(ticket, dto);

        // The event author is the pending-registration agent looked up with the ticket's Reason,
        // not the current agent; without it no refusal event can be recorded.
        var user = await agentRepository.GetUserAsync(AuthorizationConstants.PendingRegistration.Name, dto.Reason) ?? throw new InvalidOperationException($"Agent Anonymous not exists");


        List<BatchItemResultModel> resultModels = new List<BatchItemResultModel>();

        // Sign rules and approver rules from the ticket go into one list, sign rules first, so a
        // document listed in both resolves to its sign-rule action.
        var listFlowActionIdByTicket = dto.Documents.Select(sr => new { documentId = sr.DocumentId, flowActionId = (sr.FlowActionId, IsApproverRule: false) }).ToList();
        listFlowActionIdByTicket.AddRange(dto.DocumentApproverRule.Select(apr => new { documentId = apr.DocumentId, flowActionId = (apr.FlowActionId, IsApproverRule: true) }));


        bool isOwner = false;
        List<AgentType> permissionAgents = [AgentType.Owner, AgentType.Processor, AgentType.Subscriber];


        foreach (var documentId in documentIds)
        {
            // Starts as failed, so any exception leaves Succeeded false; each requested id gets
            // exactly one result, in request order.
            var batch = new BatchItemResultModel
            {
                DocumentId = documentId,
                Succeeded = false
            };
            try
            {
                // Reset per document, because the flag is declared outside the loop and a true
                // value would otherwise carry over to the next document.
                isOwner = false;
                // FirstOrDefault on a list of anonymous objects returns null for a document that
                // is not in the ticket, so reading flowActionId then throws
                // NullReferenceException; the catch reports it as CannotRefuseThisDocument.
                var flowId = listFlowActionIdByTicket.FirstOrDefault(lf => lf.documentId == batch.DocumentId).flowActionId.FlowActionId;
                var document = documentRepository.GetByIdWithSortedDocumentFlowActionsAndGlobalStatus(documentId) ?? throw new ApiException(ErrorCodes.DocumentNotFound);

                FlowAction? flowAction2 = document.DocumentFlowActions.FirstOrDefault(d => d.FlowActionId == flowId);

                if (flowAction2 is null)
                    throw new ApiException(ErrorCodes.CannotSignThisDocument);

                flowActionService.ValidateIsPendingForUser(flowAction2, business.UserAgent());

                // The check passes if any subscription on the document belongs to an Owner,
                // Processor or Subscriber agent, whoever the caller is, so one such subscription
                // is enough.
                foreach (var item in document.Subscriptions)
                {
                    if (permissionAgents.Contains(item.Agent.Type))
                        isOwner = true;
                }

                if (!isOwner)
                    throw new ApiException(ErrorCodes.CannotSignThisDocument);

                var refusalDetails = new DocumentEventRefusalDetailModel
                {
                    RefusalReason = reason
                };

                Task? setDetailsTask = null;
                document.AddEvent(EventTypes.Refusal, myevent =>
                {
                    myevent.AgentId = user.Id;

                    myevent.Details = GetEventDetailString(refusalDetails);
                    setDetailsTask = documentEventService.SetDetailsAsync(myevent, refusalDetails);
                    bool isSignRuleAction = flowAction2 is SignRule;


                    AddRefusalEventDetails(documentId, flowAction2, myevent.Id, isSignRuleAction);
                });
                if (setDetailsTask is not null)
                    await setDetailsTask;

                await flowActionService.ProcessDocumentAsync(document);
                // Saved before notifying, so ProcessAndNotifyNextSigners, which receives only the
                // id, works from the stored refusal and flow state; the second save keeps what the
                // notification step changes.
                await documentRepository.SaveChangesAsync();
                if (!disableNotifications)
                    await flowActionService.ProcessAndNotifyNextSigners(documentId);

                await documentRepository.SaveChangesAsync();

                batch.Succeeded = true;
                resultModels.Add(batch);
            }
            catch (Exception ex)
            {
                // Entities tracked while refusing the failed document are detached so later
                // documents in the batch do not save them.
                dbContext.DetachAllEntities();
                string result = "";
                if (ex is ApiException apiException)
                {
                    var errorResource = string.Empty;
                    // Only ApiException codes that carry an ErrorResourceAttribute get their own
                    // localized text; every other failure falls through to the generic
                    // CannotRefuseThisDocument message.
                    if (apiException.Code.GetCustomAttribute<ErrorResourceAttribute>() is { } errorResourceAttributes)
                    {
                        errorResource = Api.StringResources.Errors.ResourceManager.GetString(errorResourceAttributes.ResourceKey) ?? string.Empty;
                        result = errorResource;
                        batch.SucceededMessage = result;
                        resultModels.Add(batch);
                        // Skips the generic message below, which would otherwise overwrite the
                        // specific one and add the same result twice.
                        continue;
                    }
                }
                result = exception.Api(ErrorCodes.CannotRefuseThisDocument).Message;
                batch.SucceededMessage = result ?? string.Empty;
                resultModels.Add(batch);
            }
        }

        return resultModels;
    }
}
