/*
 * One transaction entry: integer id and value, acting agent id, ProductTypes product and a
 * timestamp with offset.
 */
using System;

namespace FendaVan.Servicos.Api.Transactions
{
    public class TransactionModel
    {
        public int Id { get; set; }
        public int Value { get; set; }
        public Guid AgentId { get; set; }
        public ProductTypes ProductType { get; set; }
        public DateTimeOffset Date { get; set; }
    }
}
