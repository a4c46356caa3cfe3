using Melsano.Spa.Api;
using System;

namespace Melsano.Signer.Api.Transactions
{
    /// <summary>
    /// One billed transaction, dated in UTC.
    /// </summary>
    public class TransactionListItemModel
    {
        /// <summary>
        /// Data da transação no fuso horário UTC.
        /// </summary>
        public DateTimeOffset Date { get; set; }

        /// <summary>
        /// Transaction type.
        /// </summary>
        public TransactionTypes Type { get; set; }

        /// <summary>
        /// Identifica se esta transação aconteceu durante período de teste.
        /// </summary>
        public bool TrialPeriod { get; set; }
    }

    /// <summary>
    /// Paged transaction search. Any filter left null is not applied.
    /// </summary>
    public class TransactionsPaginatedSearchParams : PaginatedSearchParams
    {
        /// <summary>
        /// Obtém apenas o tipo informado, caso esse parmetro seja informado.
        /// </summary>
        public TransactionTypes? Type { get; set; }

        /// <summary>
        /// Data de inicio da pesquisa.
        /// </summary>
        public DateTimeOffset? StartDateUtc { get; set; }

        /// <summary>
        /// Data de fim da pesquisa.
        /// </summary>
        public DateTimeOffset? EndDateUtc { get; set; }
    }
}
