using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Invoicing;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.Invoicing
{
    public class InvoiceService
    {
        private readonly ILogger<InvoiceService> _logger;
        private readonly IOptions<InvoicingConfig> invoicingConfig;
        private readonly ITimeProvider timeProvider;
        private readonly AppDbContext _dbContext;
        private readonly InvoicesRepository _invoicesRepository;

        public InvoiceService(ILogger<InvoiceService> logger, IOptions<InvoicingConfig> invoicingConfig, ITimeProvider timeProvider, AppDbContext dbContext, InvoicesRepository invoicesRepository)
        {
            _logger = logger;
            this.invoicingConfig = invoicingConfig;
            this.timeProvider = timeProvider;
            _dbContext = dbContext;
            _invoicesRepository = invoicesRepository;
        }

        public async Task<Invoice> GetRequiredByIdAsync(Guid id)
        {
            var invoice = await _invoicesRepository.GetByIdAsync(id);
            return invoice ?? throw new ApiException(ErrorCodesV2.InvoiceNotFound, "Invoice not found");
        }

        /// <summary>
        /// For the given invoice, return how many entries of the provided <paramref name="type"/> are there for each of the transaction type discriminators.
        /// </summary>
        private async Task<Dictionary<string, int>> countTypeDiscriminatorAsync(Invoice invoice, TransactionTypesV2 type, CancellationToken ct)
        {
            // Grouping by discriminator:
            var transactionCounts = await _dbContext.Transactions
                .Where(t =>
                    t.SubscriptionId == invoice.SubscriptionId &&
                    t.InvoiceId == invoice.Id &&
                    t.Type == type)
                .GroupBy(t => t.TypeDiscriminator)
                .ToDictionaryAsync(
                    g => g.Key,
                    g => g.Count()
                );

            return transactionCounts;
        }


        public async Task<SubscriptionInvoicingResult> ProcessSubscriptionInvoicingCycleAsync(
                Subscription subscription,
                DateTimeOffset timeReference,
                CancellationToken ct)
        {
            if (!invoicingConfig.Value.Enabled)
            {
                throw new InvalidOperationException("Invoicing is not enabled");
            }

            // FaceTec invoicing might only be counted for monthly closed invoices.
            if (invoicingConfig.Value.FaceTecLiveness3dMonthlyUsersInvoicingEnabled &&
                (invoicingConfig.Value.ClosingDayOfMonth != 1 || invoicingConfig.Value.ClosingOffset.TotalMinutes != 0))
            {
                throw new InvalidOperationException(
                    "Invalid config FaceTecTwoOrMoreLiveness3dPerMonthInvoicingEnabled. Closing date must be set to default (day 1 at 00:00 UTC).");
            }

            var subscriptionId = subscription.Id;

            Invoice? invoice = null;

            // in case the subscription was not being invoiced, the first transaction set the invoicing start date of the subscription
            InvoiceTransactionDto? firstPendingTransaction = null;

            // if we got a startDateReference before the start date of the subscription then it means that we want to invoice the previous months as well
            if (invoicingConfig.Value.InvoicingStartYearAndMonthReference is { } startDateReference)
            {
                // The backfill runs only while the subscription's invoicing start is unset or
                // later than the configured reference. After that, InvoicingStartDateUtc is at or
                // before the reference and this block is skipped.
                if (subscription.InvoicingStartDateUtc is null || subscription.InvoicingStartDateUtc > startDateReference.UtcDateTime)
                {
                    // we search for the FIRST transaction of the subscription that is not already in an invoice
                    firstPendingTransaction = await _invoicesRepository.GetFirstUnbilledTransactionAsync(
                        subscriptionId, new(startDateReference, timeReference), ct);

                    // try to retrieve the oldest invoice
                    var firstInvoice = await _invoicesRepository.GetFirstInvoiceAsync(subscriptionId);

                    // if we found a transaction then we will create/use an invoice that encompasses that transaction
                    // (if the invoice is already created then we just use it)
                    if (firstPendingTransaction is not null && (firstInvoice is null || firstPendingTransaction.Date < firstInvoice.StartDate))
                    {
                        invoice = await getOrCreateInvoiceContainingDateAsync(subscriptionId, firstPendingTransaction.Date);

                        // we set the invoicing start date to be the minimum between the invoice start date and the startDateReference
                        subscription.InvoicingStartDateUtc = Util.Min(invoice.StartDate, startDateReference).UtcDateTime;
                    }
                    else
                    {
                        // if we don't have any transactions to invoice then it means that the timeReference is still more recent
                        // than startDateReference and we will set the subscription to start at the given date
                        subscription.InvoicingStartDateUtc = startDateReference.UtcDateTime;
                    }
                }
            }

            // if there's no invoice already, we get or create it
            invoice ??= await getOrCreateNextPendingInvoiceAsync(subscriptionId, timeReference);


            // If there's no pending transaction to be billed in other invoices, then we search in the current invoice
            firstPendingTransaction ??= await _invoicesRepository.GetFirstUnbilledTransactionAsync(invoice.SubscriptionId.Value, new(
                invoice.StartDate,
                Util.Min(invoice.EndDate, timeReference)
                ), ct);

            // if not set yet, the invoicing start date is the invoice's start date
            subscription.InvoicingStartDateUtc ??= invoice.StartDateUtc;

            // The current invoice doesn't contain any transactions to be billed.
            if (firstPendingTransaction is null)
            {
                // If the reference time is past the period end, the period is over and has nothing
                // left to bill, so it can be closed. Otherwise it is the open current period and
                // must stay pending.
                if (timeReference > invoice.EndDate)
                {
                    // We are dealing with historical, already-closed invoices (which aren't marked complete yet)

                    if (invoicingConfig.Value.FaceTecLiveness3dMonthlyUsersInvoicingEnabled)
                    {
                        // If any FaceTecLiveness3dMonthlyUser is being invoiced, then we save the number of transactions of each of those tiers on the invoice

                        _logger.LogInformation("Counting FaceTecLiveness3dMonthlyUser of Invoice {InvoiceId}", invoice.Id);
                        var discriminatorCounts =
                            await countTypeDiscriminatorAsync(invoice, TransactionTypesV2.FaceTecLiveness3dMonthlyUser, ct);

                        invoice.OneLiveness3dPerMonth = discriminatorCounts.GetValueOrDefault(TransactionService.GetFaceTecLiveness3dMonthlyUserTierDiscriminator(FaceTecLiveness3dMonthlyUserTransactionTiers.OneLiveness3dPerMonth));
                        invoice.TwoOrMoreLiveness3dPerMonth = discriminatorCounts.GetValueOrDefault(TransactionService.GetFaceTecLiveness3dMonthlyUserTierDiscriminator(FaceTecLiveness3dMonthlyUserTransactionTiers.TwoOrMoreLiveness3dPerMonth));


                        // The two tier counts must add up to the type's total in
                        // TransactionCounts. A transaction with any other discriminator breaks the
                        // equality, and the invoice is then left incomplete.
                        var validateParsingResult = (invoice.OneLiveness3dPerMonth + invoice.TwoOrMoreLiveness3dPerMonth) ==
                                       invoice.TransactionCounts.GetValueOrDefault(TransactionTypesV2.FaceTecLiveness3dMonthlyUser);

                        if (validateParsingResult is not true)
                        {
                            throw new InvalidOperationException($"Invoice {invoice.Id} has invalid transaction count for FaceTecLiveness3dMonthlyUser");
                        }
                    }

                    // Once the invoice is Complete, the next call to
                    // getOrCreateNextPendingInvoiceAsync no longer picks it up. It moves on to, or
                    // creates, the following period.
                    invoice.ProcessingState = InvoiceProcessingStates.Complete;

                    await _dbContext.SaveChangesAsync(ct);
                    return new SubscriptionInvoicingResult(false);
                }

                // we are dealing with the current, not closed invoice, so we mark the subscription as up-to-date with our invoicing
                subscription.LastInvoicingCompleteDate = timeProvider.Now;

                await _dbContext.SaveChangesAsync(ct);
                return new SubscriptionInvoicingResult(true);
            }

            // Only up to TransactionBatchSize transactions are fetched per call. A large period
            // therefore takes several calls, and each call adds its batch to the running counts.
            var unbilledTransactions = await _invoicesRepository.GetUnbilledTransactionsAsync(subscriptionId, invoice, timeReference, invoicingConfig.Value.TransactionBatchSize, ct);

            // Grouping by type for summation:
            var transactionCounts = unbilledTransactions
                .GroupBy(t => t.TypeCode)
                .ToDictionary(
                    g => g.Key,
                    g => g.Count()
                );

            // Everything from here to the commit happens in one database transaction, so the count
            // update and the InvoiceId links either both persist or neither does. If the commit
            // isn't reached, disposing the transaction rolls it back.
            var transaction = await _dbContext.Database.BeginTransactionAsync(ct);
            try
            {
                _logger.LogInformation("Invoicing {TransactionCount} transactions for subscription {SubscriptionId} in invoice {InvoiceId} for period {StartDate} to {EndDate}.", unbilledTransactions.Count, subscriptionId, invoice.Id, invoice.StartDate, invoice.EndDate);
                foreach (var kvp in transactionCounts)
                {
                    var stringTransactionType = kvp.Key;
                    var transactionType = EnumEncoding.GetValue<TransactionTypesV2>(stringTransactionType);

                    // The counts are added to the existing values rather than replaced, because
                    // earlier batches for the same invoice have already been recorded.
                    invoice.TransactionCounts[transactionType] = invoice.TransactionCounts.GetValueOrDefault(transactionType) + kvp.Value;
                }

                invoice.TotalTransactions += unbilledTransactions.Count;

                // The invoice totals are saved first. ExecuteUpdateAsync then writes straight to
                // the database and bypasses the change tracker, so the tracked invoice changes
                // would not be flushed with it.
                await _dbContext.SaveChangesAsync(ct);

                var ids = unbilledTransactions.Select(t => t.Id);

                // The InvoiceId link is what marks these transactions as billed, so later runs
                // won't fetch or count them again. The lookup is built from the ids of this batch
                // only.
                await _dbContext.Transactions.Where(t => ids.Contains(t.Id))
                    .ExecuteUpdateAsync(s => s.SetProperty(t => t.InvoiceId, invoice.Id), ct);

                await transaction.CommitAsync(ct);

                _logger.LogInformation("Successfully invoiced {TransactionCount} transactions for subscription {SubscriptionId} in invoice {InvoiceId}.", unbilledTransactions.Count, subscriptionId, invoice.Id);
            }
            finally
            {
                if (transaction != null) await transaction.DisposeAsync(); // rollback    
            }


            // A result of false means this subscription still needs more cycles. Only the branch
            // where the current open period has nothing pending returns true.
            return new SubscriptionInvoicingResult(false);
        }

        private DateTimeOffset createInvoiceDate(int year, int month)
        {
            var s = invoicingConfig.Value;

            var closingDay = s.ClosingDayOfMonth;

            // Example: with a closing day of 31, April becomes the 30th. With -1, February 2024
            // becomes 29 + (-1) + 1 = the 29th. Very negative values are floored at day 1.
            var daysInMonth = DateTime.DaysInMonth(year, month);
            if (closingDay > daysInMonth)
            {
                // Oversized day (e.g. April has 30 days, so April 31st does not exist) -- clamp to last day of month instead
                closingDay = daysInMonth;
            }
            else if (closingDay < 0)
            {
                // Negative day handling (e.g. January 31st, August 31, November 29) -- -1 means the LAST day of the month.
                closingDay = Math.Max(1, daysInMonth + closingDay + 1);
            }

            // Midnight local to ClosingOffset; with an offset of -03:00, for example, that moment
            // is 03:00 UTC on the same day.
            return new DateTimeOffset(year, month, closingDay, 0, 0, 0, s.ClosingOffset);
        }

        public static InvoicePeriod GetMonthPeriodUtc(int year, int month)
        {
            // The period runs from the start of the month up to, but not including, the start of
            // the next month. This matches the midnight-based EndDate comparisons used for other
            // periods.
            return new
            (
                new DateTimeOffset(year, month, 1, 0, 0, 0, TimeSpan.Zero),
                new DateTimeOffset(year, month, 1, 0, 0, 0, TimeSpan.Zero).AddMonths(1)
            );
        }

        public static InvoicePeriod GetMonthPeriodUtc(DateTimeOffset inner)
        {
            // The month is taken from the UTC view, so a local date near the month edge can fall
            // in a neighbouring month.
            return GetMonthPeriodUtc(inner.UtcDateTime.Year, inner.UtcDateTime.Month);
        }

        private DateTimeOffset createInvoiceDate(DateTimeOffset dayAndMonth) => createInvoiceDate(dayAndMonth.Year, dayAndMonth.Month);

        // Find which invoice a date falls into
        private InvoicePeriod getInvoicePeriod(DateTimeOffset innerDate)
        {
            // The date is first converted to the closing offset so that the year and month are
            // taken from the closing time zone. If the date falls before that month's closing day,
            // the period started in the previous month.
            var startDateTime = createInvoiceDate(innerDate.ToOffset(invoicingConfig.Value.ClosingOffset));
            if (innerDate < startDateTime)
                startDateTime = createInvoiceDate(startDateTime.AddMonths(-1));
            // The end is the next closing date, so consecutive periods meet exactly. A period ends
            // where the next one starts.
            var endDateTime = createInvoiceDate(startDateTime.AddMonths(1));
            return new(startDateTime, endDateTime);
        }

        private async Task<Invoice> createAsync(Guid subscriptionId, InvoicePeriod period)
        {
            return await _invoicesRepository.CreateAsync(subscriptionId, period.StartDate, period.EndDate);
        }

        private async Task<Invoice> getOrCreateNextPendingInvoiceAsync(Guid subscriptionId, DateTimeOffset timeReference)
        {
            // Do we have a pending (current) invoice?
            if (await _invoicesRepository.GetFirstPendingInvoiceAsync(subscriptionId) is { } pending)
            {
                return pending;
            }

            // Do we have a previous invoice, either pending or complete?
            if (await _invoicesRepository.GetLatestInvoiceAsync(subscriptionId) is { } latest)
            {
                // So we create the next one in the sequence
                return await createNextInvoiceAsync(subscriptionId, latest);
            }

            // If we got here, we don't have any invoices yet -- create one to fit timeReference
            return await createAsync(subscriptionId, getInvoicePeriod(timeReference));
        }

        private async Task<Invoice> getOrCreateInvoiceContainingDateAsync(Guid subscriptionId, DateTimeOffset date)
        {
            // case 1: if we already have a invoice containing that date
            if (await _invoicesRepository.GetIncludingDateAsync(subscriptionId, date) is { } invoice)
            {
                return invoice;
            }

            // Do we have a previous invoice? it could be either complete or pending
            // we are also sure that no invoice includes this datetime
            if (await _invoicesRepository.GetLatestInvoiceAsync(subscriptionId) is not { } latest)
            {
                // case 2: if date is less than every invoice (first ever invoice being created for the subscription)
                return await createAsync(subscriptionId, getInvoicePeriod(date));
            }

            // case 3: if date is after the created invoices, we create other invoices chained until we get up to the transaction date
            if (date >= latest.EndDate)
            {
                var chain = await createChainedInvoicesUpToAsync(subscriptionId, latest, date);
                // The chain stops at the first invoice whose end is after the date, so its last
                // element is the one that contains the date.
                return chain.Last(); // because if all is well, it will include the transaction date
            }

            // case 4: if transaction is retroactive (less than the first created invoice)
            var first = await _invoicesRepository.GetFirstInvoiceAsync(subscriptionId);
            if (date < first.StartDate)
            {
                // we create other invoices (retroactively) chained until we get up to the transaction date
                var chain = await createChainedInvoicesRetroactiveAsync(subscriptionId, first, date);
                return chain.Last(); // because if all is well, it will include the transaction date
            }

            throw new InvalidOperationException(); // This path is unreachable -- defensive safety
        }

        private async Task<List<Invoice>> createChainedInvoicesUpToAsync(Guid subscriptionId, Invoice from,
            DateTimeOffset to)
        {
            // Chaining forward needs a target at or after the starting invoice. An invoice that
            // ends after the target is only allowed when it already contains it.
            if (from.EndDate > to && !from.IncludesDate(to))
                throw new InvalidOperationException();

            return await createChainedInvoicesAsync(from,
                current => createNextInvoiceAsync(subscriptionId, current),
                current => current.EndDate > to);
        }

        private async Task<List<Invoice>> createChainedInvoicesRetroactiveAsync(Guid subscriptionId, Invoice from,
            DateTimeOffset to)
        {
            if (from.StartDate < to && !from.IncludesDate(to))
                throw new InvalidOperationException();

            return await createChainedInvoicesAsync(from,
                current => createPreviousInvoiceAsync(subscriptionId, current),
                current => current.StartDate <= to);
        }

        private async Task<List<Invoice>> createChainedInvoicesAsync(Invoice from,
            Func<Invoice, Task<Invoice>> factory, Func<Invoice, bool> stopCondition)
        {
            var chain = new List<Invoice> { from };

            // With MaxChainedCreationDepth at 180, a gap of about 15 years of monthly periods
            // throws instead of looping. Invoices created before the throw are not removed here.
            while (!stopCondition(chain.Last()))
            {
                chain.Add(await factory(chain.Last()));
                if (chain.Count > MaxChainedCreationDepth)
                    throw new InvalidOperationException();
            }

            return chain;
        }

        /// <summary>
        /// The new period ends at the old StartDate, so the two periods stay adjacent and don't
        /// overlap.
        /// </summary>
        private Task<Invoice> createPreviousInvoiceAsync(Guid subscriptionId, Invoice first) => createAsync(subscriptionId, new(createInvoiceDate(first.StartDate.AddMonths(-1)), first.StartDate));

        /// <summary>
        /// The new period starts exactly at the previous EndDate. Its end is recomputed from the
        /// closing rules, so the current config decides where it stops.
        /// </summary>
        private Task<Invoice> createNextInvoiceAsync(Guid subscriptionId, Invoice latest) => createAsync(subscriptionId, new(latest.EndDate, createInvoiceDate(latest.EndDate.AddMonths(1))));

        /// <summary>
        /// Maximum number of invoices in a chain created at once to fill the months between an existing invoice and a transaction date.
        /// </summary>
        private const int MaxChainedCreationDepth = 180;
    }
}
