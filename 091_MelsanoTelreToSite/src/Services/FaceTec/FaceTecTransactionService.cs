/*
 * Works out which monthly-user billing transaction a FaceTec session containing Liveness3d is
 * charged to. GetOrRegisterLiveness3dMonthlyUserTransactionAsync picks a candidate transaction,
 * either from the authenticated subject for a Match3d3d session or by sub and installation id
 * within the current month. CreateOrUpdateLiveness3dMonthlyUserTransaction then reuses that
 * candidate if it falls in the month, or registers a new one. Both depend on the invoicing flag
 * for monthly users.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Invoicing;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;


namespace Melsano.TelreTo.Site.Services.FaceTec
{
    public class FaceTecTransactionService
    {
        private readonly ITimeProvider _timeProvider;
        private readonly IOptions<InvoicingConfig> _invoicingConfig;
        private readonly FaceTecRepository _faceTecRepository;
        private readonly TransactionRepository _transactionsRepository;
        private readonly TransactionService _transactionService;


        public FaceTecTransactionService(ITimeProvider timeProvider, IOptions<InvoicingConfig> invoicingConfig, FaceTecRepository faceTecRepository, TransactionRepository transactionsRepository, TransactionService transactionService)
        {
            _timeProvider = timeProvider;
            _invoicingConfig = invoicingConfig;
            _faceTecRepository = faceTecRepository;
            _transactionsRepository = transactionsRepository;
            _transactionService = transactionService;
        }


        /// <summary>
        /// Throws InvalidOperationException when the flag is off. A candidate dated inside the
        /// period is moved to the TwoOrMore tier and returned. Null or an out-of-period date
        /// registers a new OneLiveness3dPerMonth transaction.
        /// </summary>
        public Transaction CreateOrUpdateLiveness3dMonthlyUserTransaction(Transaction? previousTrasaction, InvoicePeriod period)
        {
            if (!_invoicingConfig.Value.FaceTecLiveness3dMonthlyUsersInvoicingEnabled)
            {
                throw new InvalidOperationException();
            }

            // The period is half-open, so a date equal to EndDate counts as outside it and leads
            // to a new transaction.
            if (previousTrasaction != null && previousTrasaction.Date >= period.StartDate && previousTrasaction.Date < period.EndDate)
            {
                _transactionService.UpdateFaceTecLiveness3dMonthlyUserTier(previousTrasaction, FaceTecLiveness3dMonthlyUserTransactionTiers.TwoOrMoreLiveness3dPerMonth);
                return previousTrasaction;
            }

            return _transactionService.RegisterFaceTecLiveness3dMonthlyUser(FaceTecLiveness3dMonthlyUserTransactionTiers.OneLiveness3dPerMonth);
        }


        /// <returns><see langword="null"/> if <paramref name="sessionType"/> doesn't have <see cref="FaceTecSessionTypes.Liveness3d"/> or if <see cref="InvoicingConfig.FaceTecLiveness3dMonthlyUsersInvoicingEnabled"/> isn't enabled.</returns>
        public async Task<Transaction?> GetOrRegisterLiveness3dMonthlyUserTransactionAsync(Guid subId, string installationId, FaceTecSessionTypes sessionType, FaceTecSubject authSubject, bool success)
        {
            Transaction? liveness3dMonthlyUserTransaction = null;

            if (sessionType.HasLiveness3d() && _invoicingConfig.Value.FaceTecLiveness3dMonthlyUsersInvoicingEnabled)
            {
                // This is true only for an authenticated Match3d3d session that either succeeded
                // or has failures grouped by config. For example, a failed Match3d3d with grouping
                // off is false and falls through to the installation lookup.
                bool sameMatch3d3d = authSubject != null && sessionType == FaceTecSessionTypes.Match3d3d && (success || _invoicingConfig.Value.GroupUnsuccessfullMatch3d3dAttemptsOnSameFaceTecLiveness3dMonthlyUser);

                // The same month period drives both the installation lookup and the date check
                // inside CreateOrUpdate.
                InvoicePeriod period = InvoiceService.GetMonthPeriodUtc(_timeProvider.Now);

                if (sameMatch3d3d)
                {
                    // Transactions must be loaded before CurrentLiveness3dMonthlyUserTransaction
                    // is read. If that transaction is from an earlier month, CreateOrUpdate
                    // registers a new one.
                    await _faceTecRepository.LoadTransactionsAsync(authSubject!);
                    liveness3dMonthlyUserTransaction = authSubject!.CurrentLiveness3dMonthlyUserTransaction;
                }
                else if (_invoicingConfig.Value.GroupAnonymousFaceTecLiveness3dMonthlyUsersByInstallationId)
                {
                    // When neither branch runs, the candidate stays null, so every such session
                    // registers its own transaction.
                    liveness3dMonthlyUserTransaction = await _transactionsRepository.GetFaceTecLiveness3dMonthlyUserAsync(subId, installationId, period);
                }

                liveness3dMonthlyUserTransaction = CreateOrUpdateLiveness3dMonthlyUserTransaction(liveness3dMonthlyUserTransaction, period);
                // This is overwritten on every call, so it records the most recent installation.
                liveness3dMonthlyUserTransaction.FaceTecLiveness3dMonthlyUserLatestInstallationId = installationId;


                if (sameMatch3d3d)
                {
                    // Stored back so the subject's next Match3d3d finds it. The ??= keeps any
                    // subject that is already linked.
                    authSubject!.CurrentLiveness3dMonthlyUserTransaction = liveness3dMonthlyUserTransaction;
                    liveness3dMonthlyUserTransaction.FaceTecLiveness3dMonthlyUserSubject ??= authSubject;
                }
            }

            return liveness3dMonthlyUserTransaction;
        }
    }
}
