/*
 * Holds a transaction id string and that transaction's date with offset.
 */
using System;
using System.Numerics;

namespace FendaVan.Servicos.Api.Blockchain
{
    public class BStampSignerModel
    {
        public string TransactionId { get; set; }
        public DateTimeOffset TransactionDate { get; set; }
    }
}
