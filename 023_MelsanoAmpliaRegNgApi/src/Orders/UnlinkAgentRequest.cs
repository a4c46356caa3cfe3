/*
 * Request to unlink an agent, with a required reason of at most 500 characters and a Force flag
 * that defaults to false.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class UnlinkAgentRequest
    {
        [Required]
        [MaxLength(500)]
        public string Reason { get; set; }
        public bool Force { get; set; }
    }
}
