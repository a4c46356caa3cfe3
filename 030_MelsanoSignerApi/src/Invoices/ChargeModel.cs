/*
 * Carries one charge: an amount, a ChargeTypes type, a date and an optional link to an entity by
 * id and name.
 */
using System;

namespace Melsano.Signer.Api.Invoices
{
    public class ChargeModel
    {
        public Guid Id { get; set; }
        public decimal Value { get; set; }
        public Guid? EntityId { get; set; }
        public string EntityName { get; set; }
        public string Description { get; set; }
        public ChargeTypes Type { get; set; }
        public DateTimeOffset Date { get; set; }
    }
}
