/*
 * Shared inventory request field: a required name of at most 200 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Inventories
{
    public class InventoryBaseRequest
    {
        [Required]
        [MaxLength(200)]
        public string? Name { get; set; }
    }
}
