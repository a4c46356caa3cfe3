/*
 * Inventory creation request, holding only the base name field.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Inventories
{
    public class InventoryCreateRequest : InventoryBaseRequest
    {
    }
}
