/*
 * Inventory listing entry with its identifier, name, and creation and update timestamps.
 */
using System;

namespace Melsano.Audit.Api.Inventories
{
    public class InventorySummary
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        public DateTimeOffset DateUpdated { get; set; }
    }
}
