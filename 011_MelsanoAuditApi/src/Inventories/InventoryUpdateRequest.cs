/*
 * Inventory update request, with the same single name field as creation.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Inventories
{
    public class InventoryUpdateRequest : InventoryBaseRequest
    {
    }
}
