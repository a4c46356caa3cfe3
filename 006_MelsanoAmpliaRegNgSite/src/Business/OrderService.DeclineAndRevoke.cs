using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.AmpliaRegNg.Site.Classes;
using Microsoft.EntityFrameworkCore;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;

namespace Melsano.AmpliaRegNg.Site.Business;

// Declining, revoking and unlocking orders, declining a video identification and sending the certificate issue instructions.
public partial class OrderService
{
    /// <summary>
    /// The early issue key 2 alert, built (not enqueued) when the setting enables it and the order
    /// has a key 2.
    /// </summary>
    public Notification GetEarlyKey2NotificationIfConfigured(Order order)
    {
        if (!orderConfig.Value.EarlyIssueKey2NotificationEnabled || order.ProtectedIssueKey2 == null)
        {
            return null;
        }
        return createOrderNotification(order, NotificationTypes.EarlyIssueKey2Alert, EventTypes.EarlyIssueKey2NotificationScheduled);
    }

    private async Task declineOrderAsync(Order order, OrderDeclineReasons reason, string reasonDesc = null, string description = null, Agent agent = null)
    {
        await SetStatusAsync(order, OrderStatus.Declined, false, new OrderStatusTransitionDescDto
        {
            DeclineReason = reason,
            ReasonDesc = reasonDesc,
            Description = description,
        });
        entitiesRepository.AddEvent(agent ?? requestContext.Agent, EventTypes.OrderDeclined, order, description);
        await UpdateAndSaveOrderAsync(order);
    }

    /// <summary>
    /// The forms the command line calls: decline with a description, revoke with a description (the
    /// revocation alert is enqueued through the site's job scheduler, not the given client).
    /// </summary>
    public Task DeclineOrderAsync(Order order, OrderDeclineReasons reason, string description)
        => declineOrderAsync(order, reason, null, description);

    public Task RevokeCertificateAsync(Order order, OrderRevocationReasons reason, string description, Hangfire.IBackgroundJobClient backgroundJobClient)
        => revokeCertificateAsync(order, reason, null, description);

    private async Task revokeCertificateAsync(Order order, OrderRevocationReasons reason, string reasonDesc = null, string description = null, Agent agent = null, Guid? revocationDocumentStorageId = null)
    {
        if (order.AmpliaCertificateId == null)
        {
            throw new ApiException(ErrorCodes.InvalidOrderStatus, $"Order {order.Id} has no certificate to revoke");
        }
        await ampliaService.RevokeCertificateAsync(order.AmpliaCertificateId.Value);
        order.RevocationDate = timeProvider.Now;
        order.RevocationDocumentStorageId = revocationDocumentStorageId ?? order.RevocationDocumentStorageId;
        await SetStatusAsync(order, OrderStatus.Revoked, false, new OrderStatusTransitionDescDto
        {
            RevocationReason = reason,
            ReasonDesc = reasonDesc,
            Description = description,
        });
        entitiesRepository.AddEvent(agent ?? requestContext.Agent, EventTypes.OrderRevoked, order, description);
        var notification = createOrderNotification(order, NotificationTypes.CertificateRevoked, EventTypes.OrderRevokeCertificateEmailScheduled);
        await UpdateAndSaveOrderAsync(order);
        notification.Enqueue(jobScheduler);
    }

    /// <summary>
    /// A pending "similar" operation (an earlier enrolment of the same CPF still open) is cancelled,
    /// so the operation read next is Enroll or Verify.
    /// </summary>
    private async Task processPSBioSimilarEnrollAsync(BrazilOrder brazilOrder)
    {
        var (operation, _) = await norletraPSBioService.GetOperationAsync(brazilOrder);
        if (operation.Operation == BiometricCollectionOperationTypes.Similar && brazilOrder.NorletraPSBioTcn != null)
        {
            await norletraPSBioService.CancelTransactionAsync(brazilOrder.NorletraPSBioTcn);
            brazilOrder.TcnCancellationStarted = true;
            await UpdateAndSaveOrderAsync(brazilOrder);
        }
    }

    /// <summary>
    /// The orders of the same holder (identifier and organization identifier), latest first.
    /// </summary>
    private IQueryable<Order> getLatestSimilarQuery(IQueryable<Order> query, Order order)
    {
        var organizationIdentifier = order.Holder.NormalizedOrganizationIdentifier;
        query = query.Where(o => o.Holder.NormalizedOrganizationIdentifier == organizationIdentifier);
        query = order.Holder switch
        {
            BrazilHolder brazil => query.Where(o => ((BrazilHolder)o.Holder).Cpf == brazil.Cpf),
            ParaguayHolder paraguay => query.Where(o => ((ParaguayHolder)o.Holder).NormalizedIdentification == paraguay.NormalizedIdentification
                                                        && ((ParaguayHolder)o.Holder).IdentificationTypeCode == paraguay.IdentificationTypeCode),
            _ => query.Where(o => o.Holder.NormalizedEmailAddress == order.Holder.NormalizedEmailAddress),
        };
        return query.OrderByDescending(o => o.CreationDateUtc);
    }

    /// <summary>
    /// The forms the orders controller calls: decline from the agent's request; unlock of the holder's
    /// authentication lock with the reason kept in the event data; a video identification declined by
    /// the validating agent; the certificate issue instructions sent again to the holder (once the
    /// cooldown has passed, only while the order waits for issue) or by the agent.
    /// </summary>
    public Task DeclineOrderAsync(Order order, Api.Orders.OrderDeclinationRequest request)
        => declineOrderAsync(order, request.Reason, request.ReasonDesc, request.Description);

    public async Task UnlockOrderAsync(Order order, User user, Api.Orders.OrderUnlockRequest request)
    {
        order.SubjectLock.Unlock();
        entitiesRepository.AddEvent(user, EventTypes.OrderUnlocked, order, request.Description,
            new EventData { OrderUnlockReason = request.Reason });
        await UpdateAndSaveOrderAsync(order);
    }

    public async Task DeclineVideoIdentificationAsync(Order order, Api.Orders.DeclineVideoIdentificationRequest request)
    {
        if (order.IssueType != IssueTypes.VideoIdentification)
        {
            throw new ApiException(ErrorCodes.OperationNotAllowed, $"Order {order.Id} is no video identification order");
        }
        await SetStatusAsync(order, OrderStatus.Declined, false, new OrderStatusTransitionDescDto
        {
            DeclineReason = OrderDeclineReasons.Other,
            Description = request.Description,
        });
        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderVideoIdentificationDeclined, order, request.Description);
        await UpdateAndSaveOrderAsync(order);
    }

    public async Task<Api.Orders.SendCertificateIssueInstructionsResponse> SendCertificateIssueInstructionsAsync(Order order, Agent agent)
    {
        if (order.Status != OrderStatus.WaitingIssue)
        {
            return new() { Failure = SendCertificateIssueInstructionsFailures.NotWaitingIssue };
        }
        var now = timeProvider.Now;
        var canResendOn = order.LastResendIssueNotificationDate + orderConfig.Value.ResendIssueNotificationCooldown;
        if (canResendOn > now)
        {
            return new()
            {
                Failure = SendCertificateIssueInstructionsFailures.CoolingDown,
                CanResendIn = (int)Math.Ceiling((canResendOn.Value - now).TotalSeconds),
            };
        }
        var notification = notificationRepository.CreateOrderNotification(order, NotificationTypes.IssueCertificate, null);
        entitiesRepository.AddEvent(agent, EventTypes.CertificateIssueInstructionsNotificationScheduled, order);
        order.LastResendIssueNotificationDate = now;
        await UpdateAndSaveOrderAsync(order);
        notification.Enqueue(jobScheduler);
        return new();
    }

    public async Task SendAgentCertificateIssueInstructionsAsync(Order order)
    {
        var notification = createOrderNotification(order, NotificationTypes.AgentCertificateIssuanceAlert, EventTypes.AgentCertificateIssueInstructionsNotificationScheduled);
        await UpdateAndSaveOrderAsync(order);
        notification.Enqueue(jobScheduler);
    }

    private void validateConfirmationOrderAction(Order order, User user)
    {
        if (order.Status != OrderStatus.InConfirmation)
        {
            throw new ApiException(ErrorCodes.InvalidOrderStatus, $"Order {order.Id} is not in confirmation");
        }
        validateCanUpdateOrder(order, user.Id);
    }
}
