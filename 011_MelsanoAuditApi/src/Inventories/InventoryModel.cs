/*
 * Inventory summary extended with an optional summary of its organization.
 */
using Melsano.Audit.Api.Organizations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Inventories
{
    public class InventoryModel : InventorySummary
    {
        public OrganizationSummary? Organization { get; set; }
    }
}
