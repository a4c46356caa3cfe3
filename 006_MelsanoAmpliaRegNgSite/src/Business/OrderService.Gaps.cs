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

// Members the other OrderService pieces call and no piece holds, written from their callers.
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

    private void validateConfirmationOrderAction(Order order, User user)
    {
        if (order.Status != OrderStatus.InConfirmation)
        {
            throw new ApiException(ErrorCodes.InvalidOrderStatus, $"Order {order.Id} is not in confirmation");
        }
        validateCanUpdateOrder(order, user.Id);
    }
}
