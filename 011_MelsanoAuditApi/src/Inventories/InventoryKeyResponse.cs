/*
 * Carries an inventory key string back to the caller.
 */
namespace Melsano.Audit.Api.Inventories
{
    public class InventoryKeyResponse
    {
        public string? Key { get; set; }
    }
}
