/*
 * Records a biometric transaction status reported for an order. It builds a status model from the
 * request, adds an ExternalBiometricStatusChanged event listing each field that differs from the
 * stored status, and then stores the new model on the order. When the derived collection status is
 * ValidBiometry and the request carries a related transaction, the related transaction is recorded
 * the same way in its own order fields, and its derived status is the one passed to
 * updateOrderBiometricTransactionStatusAsync. Otherwise the main transaction's derived status is
 * passed.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business;

public partial class OrderService : IOrderService
{
    public async Task UpdateOrderBiometricTransactionStatusAsync(BrazilOrder order, BiometricTransactionStatusData request)
    {
        var newNorletraStatus = new NorletraPSBioStatusModel
        {
            LocalStatus = request.LocalStatus,
            PsbioStatus = request.PsbioStatus,
            CacheStatus = request.CacheStatus,
            ConfirmedFraud = request.ConfirmedFraud
        };
        // The operation is overwritten on every call, even when no status field changes and no
        // event is added.
        order.NorletraPSBioOperation = request.Operation;
        var bioStatus = newNorletraStatus.ToBiometricCollectionStatus();

        var changes = new List<string>();
        // With no stored status, the null-conditional yields null, so a field counts as changed
        // unless the request value is also null. The entry then reads "LocalStatus: (null) ⇒ "
        // followed by the new value.
        if (order.NorletraPSBioStatus?.LocalStatus != request.LocalStatus)
        {
            changes.Add($"LocalStatus: {order.NorletraPSBioStatus?.LocalStatus ?? "(null)"} ⇒ {request.LocalStatus}");
        }
        if (order.NorletraPSBioStatus?.PsbioStatus != request.PsbioStatus)
        {
            changes.Add($"PsbioStatus: {order.NorletraPSBioStatus?.PsbioStatus ?? "(null)"} ⇒ {request.PsbioStatus}");
        }
        if (order.NorletraPSBioStatus?.CacheStatus != request.CacheStatus)
        {
            changes.Add($"CacheStatus: {order.NorletraPSBioStatus?.CacheStatus ?? "(null)"} ⇒ {request.CacheStatus}");
        }
        if (order.NorletraPSBioStatus?.ConfirmedFraud != request.ConfirmedFraud)
        {
            // ConfirmedFraud.ToString() sits behind ?., so the whole expression is null when no
            // status is stored, and "(null)" is shown.
            changes.Add($"ConfirmedFraud: {order.NorletraPSBioStatus?.ConfirmedFraud.ToString() ?? "(null)"} ⇒ {request.ConfirmedFraud}");
        }
        // Only a report that differs in at least one field adds an event, so repeating an
        // identical report leaves the event log unchanged.
        if (changes.Any())
        {
            entitiesRepository.AddEvent(requestContext.Agent, Api.EventTypes.ExternalBiometricStatusChanged, order, string.Join("; ", changes),
                new EventData { NorletraPSBioStatus = newNorletraStatus }
            );
        }
        // This must follow the comparisons. Assigning first would compare the new model with
        // itself and never log a change.
        order.NorletraPSBioStatus = newNorletraStatus;

        // A valid main transaction with a related transaction defers the final status to the
        // related one.
        if (bioStatus == BiometricCollectionStatus.ValidBiometry && request.RelatedTransaction != null)
        {
            await updateRelatedOrderBiometricTransactionStatusAsync(order, request.RelatedTransaction);
        }
        else
        {
            await updateOrderBiometricTransactionStatusAsync(order, bioStatus);
        }
    }

    /// <summary>
    /// Mirrors the public method for the related transaction and writes to the separate
    /// NorletraPSBioRelatedTransaction* fields. It always finishes with
    /// updateOrderBiometricTransactionStatusAsync, using the related transaction's derived status.
    /// </summary>
    private async Task updateRelatedOrderBiometricTransactionStatusAsync(BrazilOrder order, BiometricTransactionStatusData request)
    {
        var newNorletraStatus = new NorletraPSBioStatusModel
        {
            LocalStatus = request.LocalStatus,
            PsbioStatus = request.PsbioStatus,
            CacheStatus = request.CacheStatus,
            ConfirmedFraud = request.ConfirmedFraud
        };
        order.NorletraPSBioRelatedTransactionOperation = request.Operation;
        var bioStatus = newNorletraStatus.ToBiometricCollectionStatus();

        var changes = new List<string>();
        if (order.NorletraPSBioRelatedTransactionStatus?.LocalStatus != request.LocalStatus)
        {
            changes.Add($"LocalStatus: {order.NorletraPSBioRelatedTransactionStatus?.LocalStatus ?? "(null)"} ⇒ {request.LocalStatus}");
        }
        if (order.NorletraPSBioRelatedTransactionStatus?.PsbioStatus != request.PsbioStatus)
        {
            changes.Add($"PsbioStatus: {order.NorletraPSBioRelatedTransactionStatus?.PsbioStatus ?? "(null)"} ⇒ {request.PsbioStatus}");
        }
        if (order.NorletraPSBioRelatedTransactionStatus?.CacheStatus != request.CacheStatus)
        {
            changes.Add($"CacheStatus: {order.NorletraPSBioRelatedTransactionStatus?.CacheStatus ?? "(null)"} ⇒ {request.CacheStatus}");
        }
        if (order.NorletraPSBioRelatedTransactionStatus?.ConfirmedFraud != request.ConfirmedFraud)
        {
            changes.Add($"ConfirmedFraud: {order.NorletraPSBioRelatedTransactionStatus?.ConfirmedFraud.ToString() ?? "(null)"} ⇒ {request.ConfirmedFraud}");
        }
        if (changes.Any())
        {
            // The "Related TCN - " prefix separates these entries from main-transaction changes
            // under the same event type.
            entitiesRepository.AddEvent(requestContext.Agent, Api.EventTypes.ExternalBiometricStatusChanged, order, $"Related TCN - {string.Join("; ", changes)}",
                new EventData { NorletraPSBioStatus = newNorletraStatus }
            );
        }
        order.NorletraPSBioRelatedTransactionStatus = newNorletraStatus;

        // The TCN is stored on every call, whether or not any status field changed.
        order.NorletraPSBioRelatedTransactionTcn = request.Tcn;

        await updateOrderBiometricTransactionStatusAsync(order, bioStatus);
    }
}
