/*
 * Backfills OrderTransaction rows for orders that have none, rebuilding them from the order's
 * stored events. GetQuery picks orders with no transactions and at least one qualifying event, and
 * RunEntryAsync handles one such order. It loads that order's qualifying events and reads liveness
 * session ids out of the event details. It asks the bio service for each session's provider and
 * attempt count, then sorts the events into transaction subtypes. New transactions are only added
 * to the shared DbContext here; nothing in this class saves them.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Pki;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Client;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Commands;
using Microsoft.EntityFrameworkCore;
using RT.Comb;
using System.Text.RegularExpressions;

namespace Melsano.AmpliaRegNg.Site.Commands
{
    [Command("fill-order-transactions", "Fill OrderTransactions for old orders based on historical events based on past events, optional args --batchsize X --logfrequency Y")]
    public class FillOrderTransactionsCommand : BatchCommand<Order>
    {
        /// <summary>
        /// Supplies the Id of every new OrderTransaction as a COMB GUID.
        /// </summary>
        private readonly ICombProvider combProvider;

        /// <summary>
        /// Called once per distinct liveness session of an order to learn that session's provider
        /// and attempt count.
        /// </summary>
        private readonly IRestBioService restBioService;

        /// <summary>
        /// Event types whose subtype is fixed. Liveness events and facematch document-validation
        /// completions are absent because their subtype depends on the event details or on the bio
        /// service response. RunEntryAsync indexes this map directly, so any other event that
        /// passes the event filter must have a key here.
        /// </summary>
        private static readonly Dictionary<EventTypes, OrderTransactionSubtype> eventTypeMap = new Dictionary<EventTypes, OrderTransactionSubtype>
        {
            { EventTypes.CertificatePurchaseStarted, OrderTransactionSubtype.CertificatePurchaseA1 },
            { EventTypes.CertificatePurchaseA3Started, OrderTransactionSubtype.CertificatePurchaseA3 },
            { EventTypes.OrderDocumentAdded, OrderTransactionSubtype.OrderDocumentAdded },
            { EventTypes.OrderDocumentValidationStarted, OrderTransactionSubtype.OrderDocumentValidation },
            { EventTypes.PixPaymentCreated, OrderTransactionSubtype.PixReceived },
            { EventTypes.BoletoPaymentCreated, OrderTransactionSubtype.BoletoReceived },
            { EventTypes.CreditCardPaymentCreated, OrderTransactionSubtype.CreditCardReceived },
            { EventTypes.PaymentOrderReceived, OrderTransactionSubtype.BankOrderReceived },
            { EventTypes.PaymentIssued, OrderTransactionSubtype.Issued },
            { EventTypes.PaymentRefused, OrderTransactionSubtype.Refused },
            { EventTypes.PaymentRefundOrderCreated, OrderTransactionSubtype.RefundOrderCreated },
            { EventTypes.PaymentRefundReceived, OrderTransactionSubtype.RefundReceived },
            { EventTypes.PaymentRefundError, OrderTransactionSubtype.RefundError },
            { EventTypes.PaymentRevoked, OrderTransactionSubtype.Revoked },
            { EventTypes.CreditedOrderPurchaseTokenCreated, OrderTransactionSubtype.CreditedOrderTokenCreated },
            { EventTypes.CreditCardInvalidated, OrderTransactionSubtype.CreditCardInvalidated },
            { EventTypes.PurchaseConsumedFromManager, OrderTransactionSubtype.PurchaseConsumedFromManager },
            { EventTypes.PurchaseReleasedInManager, OrderTransactionSubtype.PurchaseReleasedInManager},
            { EventTypes.HelpdeskSessionStarted, OrderTransactionSubtype.HelpdeskSession },
            { EventTypes.OrderValidateRegistered, OrderTransactionSubtype.ValidateRegistration },
            { EventTypes.OrderValidateNotMatched, OrderTransactionSubtype.ValidateNotMatch },
            { EventTypes.OrderValidateAddressProof, OrderTransactionSubtype.ValidateAddressProof },
            { EventTypes.OrderValidateCheckDactiloscopic, OrderTransactionSubtype.ValidateDactiloscopic },
            { EventTypes.OrderValidateFacial, OrderTransactionSubtype.ValidateFacial },
            { EventTypes.OrderSignatoryNameRequested, OrderTransactionSubtype.SignatoryRequested },
            { EventTypes.OrderSignatoryNameCollected, OrderTransactionSubtype.SignatoryCollected },
            { EventTypes.AppointmentScheduled, OrderTransactionSubtype.AppointmentScheduled },
        };

        // Events in e.TypeCodes of eventTypeMap
        private static readonly List<string> eventTypeCodes = eventTypeMap.Keys.Select(t => t.GetCode()).ToList();
        // Event code for Orders_DocumentValidationCompleted
        private static readonly string documentValidationCompletedCode = EventTypes.OrderDocumentValidationCompleted.GetCode();
        /// <summary>
        /// Liveness codes are matched separately from eventTypeCodes because the resulting subtype
        /// also depends on the provider resolved at run time.
        /// </summary>
        private static readonly string livenessStartedEventCode = EventTypes.LivenessSessionStarted.GetCode();
        private static readonly string livenessCompletedEventCode = EventTypes.LivenessSessionCompleted.GetCode();

        /// <summary>
        /// Captures the 36 hex-or-hyphen characters after "Session: ". Guid.TryParse in
        /// tryParseSessionId still rejects matches that are not valid GUIDs.
        /// </summary>
        private static readonly Regex livenessSessionRegex = new Regex("Session: ([0-9a-fA-F-]{36})", RegexOptions.Compiled);
        /// <summary>
        /// Events are scoped to orders by this entity type code together with EntityId.
        /// </summary>
        private static readonly string orderEntityTypeCode = EntityTypes.Order.GetCode();

        public FillOrderTransactionsCommand(AppDbContext dbContext, ICombProvider combProvider, IRestBioService restBioService) : base(dbContext)
        {
            this.combProvider = combProvider;
            this.restBioService = restBioService;
        }

        /// <summary>
        /// This event predicate is repeated in RunEntryAsync and both copies must change together.
        /// Orders with any transaction at all are excluded, so for orders coming from here
        /// existingOTransactions in RunEntryAsync starts empty.
        /// </summary>
        protected override IQueryable<Order> GetQuery()
        {
            // All orders that dont have at least one OrderTransaction but have at least one event that could give us one
            return DbContext.Orders
                .Include(o => o.OrderTransactions)
                .Where(o => DbContext.Events.Where(e => e.EntityTypeCode == orderEntityTypeCode
                                        && e.EntityId == o.Id
                                        && (eventTypeCodes.Contains(e.TypeCode)
                                            || e.TypeCode == livenessStartedEventCode
                                            || e.TypeCode == livenessCompletedEventCode
                                            || (e.TypeCode == documentValidationCompletedCode && e.Details.Contains("Facematch"))))
                            .Count() > 0
                            && o.OrderTransactions.Count() == 0);
        }

        protected override async Task RunEntryAsync(Order order)
        {
            // Same filter as GetQuery but for one order. The events are only read, so they are not
            // tracked.
            var events = await DbContext.Events.Where(e => e.EntityTypeCode == orderEntityTypeCode
                                        && e.EntityId == order.Id
                                        && (eventTypeCodes.Contains(e.TypeCode)
                                            || e.TypeCode == livenessStartedEventCode
                                            || e.TypeCode == livenessCompletedEventCode
                                            || (e.TypeCode == documentValidationCompletedCode && e.Details.Contains("Facematch"))))
                                        .AsNoTracking()
                                        .ToListAsync();

            // Both maps are keyed by session id. A session whose provider could not be resolved
            // stores a null type and 0 attempts.
            var livenessTypesBySession = new Dictionary<Guid, LivenessTypes?>();
            var livenessAttemptsBySession = new Dictionary<Guid, int>();
            // Distinct matters because a session's started and completed events carry the same id,
            // so each session is fetched only once.
            foreach (var sessionId in events
                .Where(e => isLivenessEvent(e.TypeCode))
                .Select(e => tryParseSessionId(e.Details))
                .Where(id => id.HasValue)
                .Select(id => id!.Value)
                .Distinct())
            {
                // Sessions are resolved one after another, one service call each, before any
                // grouping takes place.
                var (livenessType, attempts) = await tryResolveLivenessTypeAsync(sessionId, order.Number);

                livenessTypesBySession[sessionId] = livenessType;
                livenessAttemptsBySession[sessionId] = attempts;
            }

            // Counts the transactions already stored for each subtype, so that only the shortfall
            // of events gets converted.
            var existingOTransactions = order.OrderTransactions.GroupBy(t => t.Subtype).ToDictionary(g => g.Key, g => g.Count());

            // The facematch check must come first. OrderDocumentValidationCompleted is not a key
            // of eventTypeMap, so letting it fall through to the map lookup would throw. A
            // liveness event whose session is unparsable or unresolved gets a null key, and the
            // Where drops it.
            var eventGroups = events.GroupBy(e =>
            {
                if (isFacematchCompletion(e.TypeCode, e.Details))
                    return OrderTransactionSubtype.FacematchDocumentValidation;
                if (isLivenessEvent(e.TypeCode))
                {
                    var sessionId = tryParseSessionId(e.Details);
                    var livenessType = sessionId.HasValue
                        ? livenessTypesBySession.GetValueOrDefault(sessionId.Value)
                        : null;
                    if (livenessType is null)
                        return null;

                    // The second argument is true only for completion events, so a session's
                    // started and completed events land in separate subtypes.
                    return OrderTransactionTypes.GetLivenessSubtype(livenessType.Value, e.TypeCode == livenessCompletedEventCode);
                }
                // This fallthrough relies on the event's Type agreeing with its TypeCode, since
                // only the codes were filtered.
                return (OrderTransactionSubtype?)eventTypeMap[e.Type];
            }).Where(g => g.Key != null);
            foreach (var groupedEvents in eventGroups)
            {
                // The key cannot be null here because null keys were filtered out above.
                var subtype = groupedEvents.Key!.Value;
                var existingCount = existingOTransactions.GetValueOrDefault(subtype, 0);

                // Skip X newest events, where X = OrderTransaction count
                var eventsToConvert = groupedEvents.OrderBy(e => e.Date).SkipLast(existingCount);
                foreach (var missingEvent in eventsToConvert)
                {
                    // Non-liveness events have no session id, and the Quantity below then falls
                    // back to 1.
                    var sessionId = isLivenessEvent(missingEvent.TypeCode) ? tryParseSessionId(missingEvent.Details) : null;
                    // Each new transaction takes its Date from the event it replaces. Its Type is
                    // derived from the subtype through OrderTransactionTypes.SubtypeToType.
                    DbContext.OrderTransactions.Add(new OrderTransaction
                    {
                        Id = combProvider.Create(),
                        OrderId = order.Id,
                        Type = OrderTransactionTypes.SubtypeToType[subtype],
                        Subtype = subtype,
                        Date = missingEvent.Date,
                        // For liveness events, Quantity = total attempts of the session; otherwise 1
                        Quantity = sessionId.HasValue ? livenessAttemptsBySession[sessionId.Value] : 1,
                    });
                }
            }
        }

        /// <summary>
        /// In-memory form of the query's facematch condition. It adds a null check because Details
        /// may be null on events loaded into memory.
        /// </summary>
        private static bool isFacematchCompletion(string typeCode, string details)
        {
            return typeCode == documentValidationCompletedCode && details != null && details.Contains("Facematch");
        }

        private static bool isLivenessEvent(string typeCode)
        {
            return typeCode == livenessStartedEventCode || typeCode == livenessCompletedEventCode;
        }

        /// <summary>
        /// Only the first "Session:" match is used. Null details, no match or an invalid GUID all
        /// return null.
        /// </summary>
        private static Guid? tryParseSessionId(string details)
        {
            var match = livenessSessionRegex.Match(details ?? "");
            if (match.Success && Guid.TryParse(match.Groups[1].Value, out var id))
                return id;
            return null;
        }

        /// <summary>
        /// Every failure path returns (null, 0): a missing status or provider, an unknown provider,
        /// or any exception. The order's other transactions are still written, and only this
        /// session's liveness events are skipped.
        /// </summary>
        private async Task<(LivenessTypes? Type, int Attempts)> tryResolveLivenessTypeAsync(Guid sessionId, string orderNumber)
        {
            try
            {
                var session = await restBioService.GetLivenessSessionStatusAsync(sessionId);
                // A missing FaceLivenessStatus leaves the provider null, which is handled as "no
                // provider info".
                var provider = session.FaceLivenessStatus?.Provider.ToString();
                if (provider == null)
                {
                    Console.WriteLine($"Order {orderNumber}: liveness session {sessionId} has no provider info, skipping its liveness transactions");
                    return (null, 0);
                }

                // The provider name is matched by substring, and FortFace is tested first. A name
                // that contains both strings therefore resolves to FortFace.
                if (provider.Contains("FortFace"))
                    return (LivenessTypes.FortFace, session.FaceLivenessStatus.AttemptCount);
                if (provider.Contains("FaceTec"))
                    return (LivenessTypes.FaceTec, session.FaceLivenessStatus.AttemptCount);

                Console.WriteLine($"Order {orderNumber}: unrecognized liveness provider '{provider}' for session {sessionId}, skipping its liveness transactions");
                return (null, 0);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Order {orderNumber}: failed to fetch liveness session status for session {sessionId} ({ex.Message}), skipping its liveness transactions");
                return (null, 0);
            }
        }
    }
}
